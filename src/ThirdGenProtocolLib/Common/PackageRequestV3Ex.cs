/*
 * Extension methods that wrap one block, or a list of blocks, into a page through a shared
 * BinPackageThird, returning a new PackageRequestV3 whose DataThree holds the page bytes.
 */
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
        public static PackageRequestV3 ToBinPackage(this List<PackageRequestV3> blocks)
        {
            PackageRequestV3 binPackage = new PackageRequestV3();
           
            // An empty or null list leaves DataThree null.
            binPackage.DataThree = Operate.GetBinPage(blocks);
        

            return binPackage;
        }
    }
}
