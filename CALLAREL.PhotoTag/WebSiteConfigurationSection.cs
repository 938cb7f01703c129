/*
 * Maps the website's configuration section onto typed properties. Each accessor reads or writes
 * the base ConfigurationSection indexer under the name given in its ConfigurationProperty
 * attribute. The configuration system supplies declared defaults and converts attribute text to
 * each property's type. Three child elements hold authentication providers, slide speeds and
 * paging. The rest are scalar settings for login, timing, thumbnails, title, and the admin and
 * guest accounts.
 */
using System;
using System.Configuration;

namespace CALLAREL.PhotoTag
{
	public class WebSiteConfigurationSection: ConfigurationSection
	{
      /// <summary>
      /// The collection of authentication providers (i.e. Basic, ntlm, etc.)
      /// </summary>
      [ConfigurationProperty("AuthProviders")]
      public AuthProviderCollection AuthProviders
      {
         get
         {
            // The indexer returns the child element built for AuthProviders, typed by this
            // property's declaration, so the cast matches; SlideSpeeds and Paging follow the same
            // pattern.
            return
               (AuthProviderCollection)(base["AuthProviders"]);
         }
         set
         {
            base["AuthProviders"] = value;
         }
      }

      /// <summary>
      /// Because IsRequired is set, reading markup that lacks this attribute raises a configuration
      /// error, so the default applies only where no such markup is read.
      /// </summary>
      [ConfigurationProperty("requireLogin", DefaultValue = true, IsRequired = true)]
      public bool RequireLogin
      {
         get
         {
            // The cast holds because the declared bool property type makes the configuration
            // system store a boxed bool.
            return (bool)base["requireLogin"];
         }
         set
         {
            // Writing through the indexer marks the section modified, so a save in Modified mode
            // writes it; on a read-only section this throws ConfigurationErrorsException.
            base["requireLogin"] = value;
         }
      }

      [ConfigurationProperty("allowGuestLogon", DefaultValue = true, IsRequired = true)]
      public bool AllowGuestLogon
      {
         get
         {
            return (bool)base["allowGuestLogon"];
         }
         set
         {
            base["allowGuestLogon"] = value;
         }
      }
      
      /// <summary>
      /// With IsRequired false, an absent attribute yields 2000; the int comes back with no range
      /// check, so zero or negative values pass through.
      /// </summary>
      [ConfigurationProperty("resizePause", DefaultValue = 2000, IsRequired = false)]
      public int ResizePause
      {
         get
         {
            return (int)base["resizePause"];
         }
         set
         {
            base["resizePause"] = value;
         }
      }

      [ConfigurationProperty("deboucePause", DefaultValue = 200, IsRequired = false)]
      public int DeboucePause
      {
         get
         {
            return (int)base["deboucePause"];
         }
         set
         {
            base["deboucePause"] = value;
         }
      }

      [ConfigurationProperty("thumbnailHeight", DefaultValue = 150, IsRequired = false)]
      public int ThumbnailHeight
      {
         get
         {
            return (int)base["thumbnailHeight"];
         }
         set
         {
            base["thumbnailHeight"] = value;
         }
      }
      [ConfigurationProperty("SlideSpeeds")]
      public SlideSpeedCollection SlideSpeeds
      {
         get
         {
            return
               (SlideSpeedCollection)(base["SlideSpeeds"]);
         }
         set
         {
            base["SlideSpeeds"] = value;
         }
      }
      [ConfigurationProperty("Paging")]
      public Paging Paging
      {
         get
         {
            return
               (Paging)(base["Paging"]);
         }
         set
         {
            base["Paging"] = value;
         }
      }
      [ConfigurationProperty("title", DefaultValue = "ePhotoBox", IsRequired = false)]
      public string Title
      {
         get
         {
            return (string)base["title"];
         }
         set
         {
            base["title"] = value;
         }
      }
      [ConfigurationProperty("rememberLoginDays", DefaultValue = 14, IsRequired = false)]
      public int RememberLoginDays
      {
         get
         {
            return (int)base["rememberLoginDays"];
         }
         set
         {
            base["rememberLoginDays"] = value;
         }
      }

      /// <summary>
      /// There is no DefaultValue and IsRequired is true, so any section read from markup must
      /// carry this attribute.
      /// </summary>
      [ConfigurationProperty("adminUserName", IsKey = false, IsRequired = true)]
      public string AdminUserName
      {
         get
         {
            return (string)base["adminUserName"];
         }
         set
         {
            base["adminUserName"] = value;
         }
      }

      [ConfigurationProperty("adminId", IsKey = false, IsRequired = true)]
      public Guid AdminId
      {
         // The adminId text is converted to a Guid by the type's converter, and malformed text
         // fails when the section is read; guestId works the same way.
         get
         {
            return (Guid)base["adminId"];
         }
         set
         {
            base["adminId"] = value;
         }
      }

      [ConfigurationProperty("adminPassword", IsKey = false, IsRequired = true)]
      public string AdminPassword
      {
         get
         {
            return (string)base["adminPassword"];
         }
         set
         {
            base["adminPassword"] = value;
         }
      }

      [ConfigurationProperty("guestUserName", IsKey = false, IsRequired = true)]
      public string GuestUserName
      {
         get
         {
            return (string)base["guestUserName"];
         }
         set
         {
            base["guestUserName"] = value;
         }
      }

      [ConfigurationProperty("guestId", IsKey = false, IsRequired = true)]
      public Guid GuestId
      {
         get
         {
            return (Guid)base["guestId"];
         }
         set
         {
            base["guestId"] = value;
         }
      }

      [ConfigurationProperty("guestPassword", IsKey = false, IsRequired = true)]
      public string GuestPassword
      {
         get
         {
            return (string)base["guestPassword"];
         }
         set
         {
            base["guestPassword"] = value;
         }
      }
   }
}
