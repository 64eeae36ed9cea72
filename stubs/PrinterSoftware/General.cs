// Stand-in for the printer software's general service layer (a host program, not rebuilt).
namespace Telnedex.ServiceLayer.General
{
    public enum TelnedexProducts { PreFix }

    public class TelnedexApplication
    {
        public string Brand { get; private set; }
        public string RootProgDataDirectoryName { get; private set; }

        public static TelnedexApplication FromProduct(TelnedexProducts product)
        {
            return new TelnedexApplication { Brand = "Brisavia", RootProgDataDirectoryName = product.ToString() };
        }
    }

    /// <summary>The stand-in has no service to start.</summary>
    public class GeneralService
    {
        public GeneralService(string product, string version)
        {
        }
    }
}
