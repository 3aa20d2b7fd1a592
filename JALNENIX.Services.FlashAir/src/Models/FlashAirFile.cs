/*
 * One file entry in a FlashAirDirectory with size, attribute and packed date and time values;
 * ConvertedDate unpacks the date.
 */
using System;
using System.IO;

namespace JALNENIX.Services.FlashAir.Models
{
    public class FlashAirFile
    {
        public FlashAirFile(FlashAirDirectory parent, string name)
        {
            Parent = parent;
            Name = name;
        }

        public FlashAirDirectory Parent { get; }
        public string Name { get; }
        /// <summary>
        /// Needs a non-null Parent; the path comes from the parent's chain.
        /// </summary>
        public string FullName => Path.Combine(Parent.FullName, Name);
        public long Size { get; set; }
        public int Attribute { get; set; }
        public int Date { get; set; }
        public int Time { get; set; }

        /// <summary>
        /// The top 7 of 16 bits are the year offset from 1980, the next 4 the month and the low 5
        /// the day; zero yields null.
        /// </summary>
        public DateTime? ConvertedDate
        {
            get
            {
                if (Date != 0)
                {
                    var bits = Convert.ToString(Date, 2);
                    // Convert.ToString drops leading zeros, so padding to 16 digits aligns the
                    // fixed offsets: Date 33 gives "100001", padded to 0000000 0001 00001, which
                    // is year offset 0, month 1, day 1.
                    while (bits.Length < 16)
                    {
                        bits = bits.Insert(0, "0");
                    }

                    var y = bits.Substring(0, 7);
                    var m = bits.Substring(7, 4);
                    var d = bits.Substring(11, 5);

                    var year = Convert.ToInt16(y, 2);
                    var realYear = 1980 + year;
                    var month = Convert.ToInt16(m, 2);
                    var day = Convert.ToInt16(d, 2);

                    return new DateTime(realYear, month, day);
                }

                return null;
            }
        }
    }
}
