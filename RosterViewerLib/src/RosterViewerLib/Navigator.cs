using System.Threading.Tasks;
using Optimization;
using RosterViewerLib.SimpleFramework;

namespace RosterViewerLib
{
    /// <summary>
    /// Follows the links of the start page: its own zenrobex:// links open the About window or a
    /// recent roster; any other link opens in the browser.
    /// </summary>
    internal class Navigator
    {
        private const string AboutLink = "zenrobex://aboutDialog";
        private const string OpenRosterLink = "zenrobex://openExistingRoster/?name=";

        private readonly RosterViewerWindow window;

        internal Navigator(RosterViewerWindow window)
        {
            this.window = window;
        }

        internal async Task NavigateTo(string uri)
        {
            if (uri == AboutLink)
            {
                window.ShowAbout();
            }
            else if (uri.StartsWith(OpenRosterLink))
            {
                await window.OpenFileAsync(new DiskFile(uri.Substring(OpenRosterLink.Length)), null, SearchResultKindN.Backward);
            }
            else
            {
                WindowInterface.Current.OpenUrl(uri);
            }
        }
    }
}
