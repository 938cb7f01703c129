/*
 * Maps tags between the domain entity and a DTO that holds an id, a name and, when requested, the
 * tag's photos. Linked photos are copied in both directions with only id, size, dimensions and
 * date taken. Metadata, Created and the photos' own tags are left out, so the mapping never
 * recurses into Photo.FromEntity.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CALLAREL.PhotoTag.Domain;

namespace CALLAREL.PhotoTag.Dto
{
    public class Tag : IDto<Domain.Tag> 
    {
        public Tag()
        {
            Photos = new List<Photo>();
        }

        public void FromEntity(Domain.Tag entity, params string[] includes)
        {

            Id = entity.TagId;
            Name = entity.TagName;

            if (entity.Photos != null)
            {
                // Photos are filled only when "Photos" is among the includes and the entity has a
                // photo collection.
                if (includes.Contains<string>(@"Photos"))
                {
                    foreach (Domain.Photo p in entity.Photos)
                    {
                        Photos.Add(new Photo() {PhotoId = p.PhotoId, ImageHeight = p.ImageHeight, ImageWidth = p.ImageWidth, PhotoFileSize = p.PhotoFileSize, DateTaken = p.DateTaken});
                    }
                }
            }

        }

        public Domain.Tag ToEntity()
        {
            var tag = new Domain.Tag() {TagId = Id, TagName = Name};

            if (Photos != null)
            {
                foreach (Photo p in Photos)
                {
                    // Each DTO photo becomes a new entity with the same five fields and is added
                    // to the collection the new tag exposes.
                    tag.Photos.Add(new Domain.Photo() {PhotoId = p.PhotoId, ImageHeight = p.ImageHeight, ImageWidth = p.ImageWidth, PhotoFileSize = p.PhotoFileSize, DateTaken = p.DateTaken});
                }
            }

            return tag;
        }


        public int Id { get; set; }
        public string Name { get; set; }

        public List<Photo> Photos { get; private set; } 

    }
}
