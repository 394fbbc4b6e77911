/*
 * Exposes the native solver's largest double constant, read once when the class loads.
 */
namespace LinProg {
  public class Clp {
    public Clp() {
    }

    public static readonly double COIN_DBL_MAX = ClpWrapper.COIN_DBL_MAX_get();
  }
}
