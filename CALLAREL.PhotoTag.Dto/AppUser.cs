/*
 * Converts between the domain user entity and a transfer shape for callers, renaming the native
 * provider and hiding the stored password. FromEntity turns the numeric Orgin into its AuthOrgin
 * name and shows Native as "ePhotoBox". ToEntity maps that label back to "Native" before resolving
 * the number through Domain.AppUser.GetAuthOrgin.
 */
using System;
using CALLAREL.PhotoTag.Domain;

namespace CALLAREL.PhotoTag.Dto
{
    public class AppUser : IDto<Domain.AppUser>
    {
        public AppUser()
        {
        }

        public void FromEntity(Domain.AppUser entity, params string[] includes)
        {
            // Orgin is an int, so casting it to AuthOrgin and taking the name gives the provider
            // label; a value with no matching enum member yields its digits as text.
            string provider = ((AuthOrgin)entity.Orgin).ToString();
            if (provider.Equals(AuthOrgin.Native.ToString(), StringComparison.CurrentCultureIgnoreCase))
            {
                provider = "ePhotoBox";
            }    
            Id = entity.AppUserId;
            WebUserId = entity.WebUserId;
            FirstName = entity.FirstName;
            LastName = entity.LastName;
            UserId = entity.UserId;
            // The stored password is never copied out, so callers always see eight asterisks.
            Password = new string('*', 8);
            Provider = provider;
            Email = entity.Email;
            Admin = entity.Admin;
            Enabled = entity.Enabled;
            ChangePassword = entity.ChangePassword;
        }

        public Domain.AppUser ToEntity()
        {
            string provider = Provider;
            // A null Provider throws here, because Equals is called on it.
            if (provider.Equals("ePhotoBox", StringComparison.CurrentCultureIgnoreCase))
            {
                provider = "Native";
            }            
            // Password is copied as it is held, so a DTO filled by FromEntity carries its eight
            // asterisks into the new entity.
            return new Domain.AppUser()
            {
                AppUserId = this.Id,
                WebUserId = this.WebUserId,
                FirstName = this.FirstName,
                LastName = this.LastName,
                UserId = this.UserId,
                Password = this.Password,
                Email = this.Email,
                Admin = this.Admin,
                Orgin = (int)Domain.AppUser.GetAuthOrgin(provider),
                Enabled = this.Enabled,
                ChangePassword = this.ChangePassword
            };


        }

        public int Id { get; set; }

        public Guid WebUserId { get; set; }

        public string FirstName { get; set; }

        public string LastName { get; set; }

        public string UserId { get; set; }

        public string Password { get; set; }

        public string Email { get; set; }

        public string Provider { get; set; }

        public bool Admin { get; set; }

        public bool Enabled { get; set; }

        public bool ChangePassword { get; set; }

    }
}
