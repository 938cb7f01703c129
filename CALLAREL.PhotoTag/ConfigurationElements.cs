/*
 * Defines the config elements that the site's sections are built from: sign-in providers and slide
 * speeds as keyed collections, and paging sizes for desktop and mobile. Each property reads and
 * writes the element's value bag under its attribute name, so the string in the getter and setter
 * must match the ConfigurationProperty name. An optional attribute that is left out yields its
 * DefaultValue.
 */
using System.Configuration;

namespace CALLAREL.PhotoTag
{
	/// <summary>
	/// An external sign-in provider, looked up by name.
	/// </summary>
	public class AuthProvider : ConfigurationElement
	{
      /// <summary>
      /// Name is the key that AuthProviderCollection uses to look providers up.
      /// </summary>
      [ConfigurationProperty("name", IsKey = true, IsRequired = true)]
      public string Name
      {
         get { return (string)base["name"]; }
         set { base["name"] = value; }
      }

      /// <summary>
      /// A provider with no enabled attribute counts as disabled.
      /// </summary>
      [ConfigurationProperty("enabled", DefaultValue = false, IsRequired = false)]
      public bool Enabled
      {
         get { return (bool)base["enabled"]; }
         set { base["enabled"] = value; }
      }
	}

	public class AuthProviderCollection : ConfigurationElementCollection
	{
      protected override ConfigurationElement CreateNewElement()
      {
         return new AuthProvider();
      }

      protected override object GetElementKey(ConfigurationElement element)
      {
         // The key is the name attribute as written, so the indexer finds a provider by that same
         // text.
         return ((AuthProvider)element).Name;
      }

      /// <summary>
      /// Null when no provider has that name.
      /// </summary>
      public new AuthProvider this[string name]
      {
         // Hides the base string indexer so that lookups return a typed AuthProvider.
         get { return (AuthProvider)BaseGet(name); }
      }
	}

	/// <summary>
	/// A slide show speed offered to the client: its label and time in milliseconds.
	/// </summary>
	public class SlideSpeed : ConfigurationElement
	{
      /// <summary>
      /// Label is the key, so the collection holds each speed under its label.
      /// </summary>
      [ConfigurationProperty("label", IsKey = true, IsRequired = true)]
      public string Label
      {
         get { return (string)base["label"]; }
         set { base["label"] = value; }
      }

      /// <summary>
      /// A speed with no time attribute runs at 4000 milliseconds, four seconds per slide.
      /// </summary>
      [ConfigurationProperty("time", DefaultValue = 4000, IsRequired = false)]
      public int Time
      {
         get { return (int)base["time"]; }
         set { base["time"] = value; }
      }
	}

	public class SlideSpeedCollection : ConfigurationElementCollection
	{
      protected override ConfigurationElement CreateNewElement()
      {
         return new SlideSpeed();
      }

      protected override object GetElementKey(ConfigurationElement element)
      {
         // Labels serve as keys, just as names do for providers.
         return ((SlideSpeed)element).Label;
      }
	}

	/// <summary>
	/// How many photos the client loads first, on each lazy load and at most; the ...Mobile values
	/// are for mobile browsers.
	/// </summary>
	public class Paging : ConfigurationElement
	{
      /// <summary>
      /// By default the client loads 100 photos first, 50 on each lazy load and 1000 at most; the
      /// mobile defaults below are 30, 15 and 300.
      /// </summary>
      [ConfigurationProperty("initialLoad", DefaultValue = 100)]
      public int InitialLoad
      {
         get { return (int)base["initialLoad"]; }
         set { base["initialLoad"] = value; }
      }

      [ConfigurationProperty("lazyLoad", DefaultValue = 50)]
      public int LazyLoad
      {
         get { return (int)base["lazyLoad"]; }
         set { base["lazyLoad"] = value; }
      }

      [ConfigurationProperty("maxLoad", DefaultValue = 1000)]
      public int MaxLoad
      {
         get { return (int)base["maxLoad"]; }
         set { base["maxLoad"] = value; }
      }

      [ConfigurationProperty("initialLoadMobile", DefaultValue = 30)]
      public int InitialLoadMobile
      {
         get { return (int)base["initialLoadMobile"]; }
         set { base["initialLoadMobile"] = value; }
      }

      [ConfigurationProperty("lazyLoadMobile", DefaultValue = 15)]
      public int LazyLoadMobile
      {
         get { return (int)base["lazyLoadMobile"]; }
         set { base["lazyLoadMobile"] = value; }
      }

      [ConfigurationProperty("maxLoadMobile", DefaultValue = 300)]
      public int MaxLoadMobile
      {
         get { return (int)base["maxLoadMobile"]; }
         set { base["maxLoadMobile"] = value; }
      }
	}
}
