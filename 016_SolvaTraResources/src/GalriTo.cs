namespace SolvaTra.Resources
{
  using System.Globalization;

  using SolvaTra.Resources.LanguageResources;

  /// <summary>
  /// Singleton class that provides convienence routines
  /// for accessing the global resource files.
  /// </summary>
  public class GalriTo
  {
    /// <summary>
    /// Created lazily on first read of Instance and then reused for the process lifetime.
    /// </summary>
    private static GalriTo _instance;

    /// <summary>
    /// Protected rather than private so subclasses can override the virtual lookups.
    /// </summary>
    protected GalriTo()
    {
    }

    public static GalriTo Instance
    {
      get
      {
        if (null == _instance)
        {
          // Second null check inside the lock stops two threads that both saw null from each
          // creating an instance.
          lock (typeof(GalriTo))
          {
            if (null == _instance)
            {
              _instance = new GalriTo();
            }
          }
        }

        return _instance;
      }
    }


    /// <summary>
    /// Returns a string resource, or null when the resource
    /// is missing or is not a string
    /// </summary>
    /// <param name="resourceKey"></param>
    public string GetStringResource(string resourceKey)
    {
      object oResource = this.GetObject(resourceKey);
      if (null == oResource)
      {
        return null;
      }

      // The "as" cast yields null for any non-string resource, so callers get null for both
      // missing and wrongly typed keys.
      return oResource as string;
    }


    /// <summary>
    /// Returns an application defined resource object
    /// </summary>
    /// <param name="resourceKey"></param>
    public virtual object GetObject(string resourceKey)
    {
      // A set Culture overrides the thread's UI culture for every lookup through this overload.
      if (null != Culture)
      {
        return GetObject(resourceKey, this.Culture);
      }
      object oResource = SolvaTra.Resources.LanguageResources.GlobalResources.
        ResourceManager.GetObject(resourceKey);
      return oResource;
    }


    /// <summary>
    /// Returns an application defined resource object
    /// </summary>
    /// <param name="resourceKey"></param>
    /// <param name="cultureInfo"></param>
    public virtual object GetObject(string resourceKey, CultureInfo cultureInfo)
    {
      object oResource = SolvaTra.Resources.LanguageResources.GlobalResources.
        ResourceManager.GetObject(resourceKey, cultureInfo);
      return oResource;
    }

    public virtual System.Globalization.CultureInfo Culture { get; set; }
}
}
