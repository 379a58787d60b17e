/*
 * Plain settable classes describe app resources: each App carries identity, display text, a path,
 * visibility flags, an image hash and several URL-wrapped links. AppResourceList wraps the
 * resource collection, finds an entry by id or title, and separately holds a list of RDP apps.
 */
using System.Collections.Generic;
using System.Linq;
using System;
namespace SYTANOR.Hosted.Client
{
    public class App
    {
        public string id
        {
            get;
            set;
        }
        public UrlProperty link
        {
            get;
            set;
        }
        public string title
        {
            get;
            set;
        }
        public string summary
        {
            get;
            set;
        }
        public string path
        {
            get;
            set;
        }
        public string resourceType
        {
            get;
            set;
        }
        public Boolean enabled
        {
            get;
            set;
        }
        public Boolean showOnDesktop
        {
            get;
            set;
        }
        public Boolean showOnStartMenu
        {
            get;
            set;
        }
        public UrlProperty launchICA
        {
            get;
            set;
        }
        public UrlProperty image
        {
            get;
            set;
        }
        public UrlProperty icon
        {
            get;
            set;
        }
        public string imageHash
        {
            get;
            set;
        }
    }
    /// <summary>
    /// Wraps a single url string, so the link, launch, image and icon properties of App are objects
    /// that hold a url rather than plain strings.
    /// </summary>
    public class UrlProperty
    {
        public string url
        {
            get;
            set;
        }
    }
    public class AppResource
    {
        public List<App> resource
        {
            get;
            set;
        }
    }
    public class AppResourceList
    {
        public AppResource resources
        {
            get;
            set;
        }
        public App GetCitrixAppByIDOrTitle(String value)
        {
            // Returns the first app in list order whose id or title equals the value, with
            // case-sensitive ordinal comparison; if resources, its list or any match is missing,
            // the result is null.
            return resources?.resource?.FirstOrDefault(a => a.id == value || a.title == value);
        }
        /// <summary>
        /// Kept apart from resources and not searched by the lookup above.
        /// </summary>
        public List<Service.API.Models.RDPApp> RDPApps
        {
            get;
            set;
        }

    }
}
