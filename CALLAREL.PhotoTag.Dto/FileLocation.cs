/*
 * Describes where an image file lives: a partition number from 1 to 1000, an image type and a bare
 * file name, rendered as a relative backslash path. One constructor parses an escaped
 * "partition,file" token and the other takes the parts directly. Both reject out-of-range
 * partitions and file names with invalid characters, backslashes or "..", and they throw
 * ArgumentException when they do.
 */
using System;
using System.IO;
using System.Web;
using CALLAREL.PhotoTag.Domain;


namespace CALLAREL.PhotoTag.Dto
{
    public struct FileLocation
    {
        /// <summary>
        /// The chained this() assigns every backing field, so the instance check methods can be
        /// called before all properties are set.
        /// </summary>
        public FileLocation(string particianAndFileName, string imageType) : this()
        {
            string particianAndFileNameDecrypted = ParamEncryptor.Decrypt(System.Uri.UnescapeDataString(particianAndFileName));
            // Either ',' or '|' separates the parts, and exactly two are needed. "12,a.jpg" gives
            // partition 12 and file "a.jpg", while "12|a,b.jpg" splits into three parts and
            // throws.
            string[] locationInfo = particianAndFileNameDecrypted.Split(new[] {',', '|'});

            if (locationInfo.Length != 2)
            {
                throw new ArgumentException("Invalid partician or file name.", "particianAndFileName");
            }

            int p;

            if (!int.TryParse(locationInfo[0], out p))
            {
                throw new ArgumentException("Invalid partician or file name.", "particianAndFileName");
            }

            CheckPartician(p);

            Partician = p;

            CheckFileName(locationInfo[1]);

            FileName = locationInfo[1];

            PhotoImageType t;

            // Parsing ignores case.
            if (!Enum.TryParse<PhotoImageType>(imageType, true, out t))
            {
                throw new ArgumentException("Invalid image type name.", "imageType");
            }

            ImageType = t;
        }

        public FileLocation(int partician, PhotoImageType imageType, string fileName) : this()
        {
            CheckFileName(fileName);
            CheckPartician(partician);

            Partician = partician;
            FileName = fileName;

            ImageType = imageType;
        }

        public int Partician { get; set; }

        public string FileName { get; set; }

        public PhotoImageType ImageType { get; set; }

        private void CheckPartician(int partician)
        {
            // Both ends are inclusive: 1 and 1000 pass, while 0 and 1001 throw.
            if (partician < 1 || partician > 1000)
            {
                throw new ArgumentException("Invalid partician number.", "partician");
            }
        }

        private void CheckFileName(string fileName)
        {
            if (fileName.IndexOfAny(Path.GetInvalidFileNameChars()) != -1)
            {
                throw new ArgumentException("Invalid file name.", "fileName");
            }

            // ToString joins the parts with backslashes, so a backslash or ".." in the name would
            // change the path it forms.
            if (fileName.IndexOf(@"\") != -1)
            {
                throw new ArgumentException("Invalid file name.", "fileName");
            }

            if (fileName.IndexOf("..") != -1)
            {
                throw new ArgumentException("Invalid file name.", "fileName");
            }
        }

        public override string ToString()
        {
            // Partition 12 and file "a.jpg" give "12\", then the enum name of ImageType, then
            // "\a.jpg".
            return string.Format(@"{0}\{1}\{2}", Partician, ImageType, FileName);
        }


    }
}
