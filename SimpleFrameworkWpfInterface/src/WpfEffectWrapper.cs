/*
 * Holds a WPF drop shadow as the framework's SEffect so this layer can later read the underlying
 * Effect back.
 */
using System.Windows.Media.Effects;
using RosterViewerLib.SimpleFramework.Media.Effects;

namespace SimpleFrameworkWpfInterface
{
    internal class WpfEffectWrapper: SEffect
    {
        internal Effect effect;

        internal WpfEffectWrapper(DropShadowEffect effect)
        {
            this.effect = effect;
        }
    }
}
