/*
 * Maps photos between the domain entity and a DTO whose Metadata field packs the web directory
 * number and file name as "directory,file". FromEntity copies the scalar fields, and it copies the
 * photo's tags only when "Tags" is among the includes. ToEntity unpacks Metadata back into
 * directory and file and rebuilds the tag entities.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using CALLAREL.PhotoTag.Domain;


namespace CALLAREL.PhotoTag.Dto
{
    public class Photo : IDto<Domain.Photo>
    {
        public Photo()
        {
            Tags = new List<Tag>();
        }

        /// <summary>
        /// This constructor does not chain to the parameterless one, and FromEntity without
        /// includes adds no tags, so Tags stays null here.
        /// </summary>
        public Photo(Domain.Photo photo)
        {
            FromEntity(photo);
        }

        public void FromEntity(Domain.Photo entity, params string[] includes)
        {

            PhotoId = entity.PhotoId;
            PhotoFileSize = entity.PhotoFileSize;
            DateTaken = entity.DateTaken;
            ImageWidth = entity.ImageWidth;
            ImageHeight = entity.ImageHeight;
            // WebFile is trimmed, so directory 7 and file "a.jpg " give "7,a.jpg" before Encrypt.
            Metadata = ParamEncryptor.Encrypt(string.Format(@"{0},{1}", entity.WebFileDirectory.ToString(), entity.WebFile.Trim()));
            Created = entity.Created;

            if (entity.Tags != null)
            {
                // An empty includes array adds nothing. A null one throws from Contains when
                // entity.Tags is set.
                if (includes.Contains<string>(@"Tags"))
                {
                    foreach (Domain.Tag tag in entity.Tags)
                    {
                        Tags.Add(new Tag() { Id = tag.TagId, Name = tag.TagName });
                    }
                }
            }

        }

        public Domain.Photo ToEntity()
        {

            // A null Created becomes the current local time.
            var photo = new Domain.Photo()
                {
                    PhotoId = this.PhotoId,
                    PhotoFileSize = this.PhotoFileSize,
                    ImageHeight = this.ImageHeight,
                    ImageWidth = this.ImageWidth,
                    DateTaken = this.DateTaken,
                    Created = this.Created.HasValue? (DateTime)this.Created : DateTime.Now
                };

            if (!string.IsNullOrEmpty(Metadata))
            {
                // Metadata is URI-unescaped first, so "7%2Ca.jpg" reads as "7,a.jpg".
                string param = ParamEncryptor.Decrypt(System.Uri.UnescapeDataString(Metadata));          
                string[] loc = param.Split(new char[] {','});
                
                // Fewer than two parts leaves the directory and file unset. With more than two,
                // only the first two are used, so "7,a,b.jpg" gives file "a". A non-numeric first
                // part makes Int32.Parse throw.
                if (loc.Length > 1)
                {
                    photo.WebFileDirectory = Int32.Parse(loc[0]);
                    photo.WebFile = loc[1];
                }
            }

            // Tags is null when the DTO was built through the entity constructor, which is why it
            // is checked here.
            if (Tags != null)
            {
                foreach (Tag t in Tags)
                {
                    photo.Tags.Add(new Domain.Tag() { TagId = t.Id, TagName = t.Name });
                }
            }

            return photo;
        }

        public int PhotoId { get; set; }
        public long PhotoFileSize { get; set; }
        public DateTime? DateTaken { get; set; }
        public int ImageWidth { get; set; }
        public int ImageHeight { get; set; }
        public string Metadata { get; set; }
        public DateTime? Created { get; set; }
        public virtual List<Tag> Tags { get; private set; }
    }
}
