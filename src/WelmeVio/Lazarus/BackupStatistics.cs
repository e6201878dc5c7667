/*
 * Holds the sector counters for a backup and gets byte totals by multiplying sector counts by
 * SectorSize.
 */
using Lazarus;

namespace WelmeVio.Lazarus
{
    public class BackupStatistics
    {
        public uint SectorSize
        {
            get;
            set;
        }

        public ulong NumSectorsWritten
        {
            get;
            set;
        }

        public ulong NumSectorsReadFromParent
        {
            get;
            set;
        }

        public ulong NumSectorsReadFromSource
        {
            get;
            set;
        }

        public long BytesChanged
        {
            get
            {
                return (long)this.NumSectorsWritten * this.SectorSize;
            }
        }

        public long BytesTransferred
        {
            get
            {
                // Adds all three counters before scaling, so 10 written plus 5 and 5 read with
                // 512-byte sectors gives 20 × 512 = 10240 bytes.
                return (long)(this.NumSectorsWritten + this.NumSectorsReadFromParent + this.NumSectorsReadFromSource) * this.SectorSize;
            }
        }
    }
}
