/*
 * Returns the free disk space reported by SimpleDiskUtils multiplied by 2^20 through a 20-bit left
 * shift, so a reading of 3 becomes 3145728.
 */
using UnityEngine;
using SimpleDiskUtils;

namespace Garberex.Utility{
    public class DiskCheck{

        public static long CheckAvailableSpace(){
            
            long diskbyte = (long)1048576;
            diskbyte = SimpleDiskUtils.DiskUtils.CheckAvailableSpace( true );
            diskbyte = diskbyte << 20;

            return diskbyte;
        }
    }


}
