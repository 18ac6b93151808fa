using System.Collections.Generic;

namespace ThirdGenProtocolLib.Common
{
  public  static class PackageRequestV3Ex
    {
        private static readonly BinPackageThird Operate = new BinPackageThird();
        public static PackageRequestV3 ToBinPackage(this PackageRequestV3 pv3)
        {
            return new List<PackageRequestV3>() { pv3 }.ToBinPackage();
        }
        public static PackageRequestV3 ToBinPackage(this List<PackageRequestV3> pv3)
        {
            PackageRequestV3 pbj = new PackageRequestV3();
           
            pbj.DataThree = Operate.GetBinPage(pv3);
        

            return pbj;
        }
    }
}
