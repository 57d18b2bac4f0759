// Stand-in for the parts of DotNetNuke's Entities namespaces that the module and the stand-in
// host page call; DotNetNuke itself can't be had here.
namespace DotNetNuke.Entities.Modules
{
    using System.Collections;
    using System.Web.UI;
    using DotNetNuke.Entities.Users;

    /// <summary>
    /// Base of a module view: the host page fills Settings and makes the portal user current.
    /// </summary>
    public class PortalModuleBase : UserControl
    {
        private readonly Hashtable _settings = new Hashtable();

        public Hashtable Settings
        {
            get { return _settings; }
        }

        public UserInfo UserInfo
        {
            get { return UserController.GetCurrentUserInfo(); }
        }

        /// <summary>
        /// The stand-in host has one portal.
        /// </summary>
        public int PortalId
        {
            get { return 0; }
        }
    }
}

namespace DotNetNuke.Entities.Users
{
    using System.Collections.Generic;
    using System.Web;

    public class UserInfo
    {
        private readonly UserProfile _profile = new UserProfile();

        public string Username { get; set; }

        public UserProfile Profile
        {
            get { return _profile; }
        }
    }

    public class UserProfile
    {
        internal readonly Dictionary<string, string> Properties = new Dictionary<string, string>();

        /// <summary>
        /// An unset property reads as null.
        /// </summary>
        public string GetPropertyValue(string propertyName)
        {
            string value;
            return Properties.TryGetValue(propertyName, out value) ? value : null;
        }

        public void SetProfileProperty(string propertyName, string propertyValue)
        {
            Properties[propertyName] = propertyValue;
        }
    }

    /// <summary>
    /// Keeps each user's profile in memory for the life of the application. A request works on
    /// its own copy until UpdateUser stores it back.
    /// </summary>
    public class UserController
    {
        internal const string CURRENTUSER = "UserInfo";
        private static readonly Dictionary<string, Dictionary<string, string>> profiles = new Dictionary<string, Dictionary<string, string>>();

        /// <summary>
        /// The user that the host page made current for this request, else an anonymous user
        /// with no name.
        /// </summary>
        public static UserInfo GetCurrentUserInfo()
        {
            UserInfo user = HttpContext.Current == null ? null : HttpContext.Current.Items[CURRENTUSER] as UserInfo;
            return user ?? new UserInfo();
        }

        public static UserInfo GetUserByName(int portalId, string username)
        {
            UserInfo user = new UserInfo { Username = username };
            lock (profiles)
            {
                Dictionary<string, string> stored;
                if (profiles.TryGetValue(username, out stored))
                {
                    foreach (KeyValuePair<string, string> property in stored)
                        user.Profile.SetProfileProperty(property.Key, property.Value);
                }
            }
            return user;
        }

        public static void UpdateUser(int portalId, UserInfo user)
        {
            lock (profiles)
            {
                profiles[user.Username] = new Dictionary<string, string>(user.Profile.Properties);
            }
        }
    }
}

namespace DotNetNuke.Entities.Host
{
    using System;

    public class Host
    {
        private static readonly string guid = Guid.NewGuid().ToString();

        /// <summary>
        /// This installation's identifier; the stand-in makes a new one each time it starts,
        /// which is also when its profiles are lost.
        /// </summary>
        public static string GUID
        {
            get { return guid; }
        }
    }
}
