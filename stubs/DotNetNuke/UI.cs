// Stand-in for DotNetNuke's label control and its Default.aspx host page, which can't be had
// here. The page does the host's part for one module and no more.
namespace DotNetNuke.UI.UserControls
{
    using System.Web;
    using System.Web.UI;

    public class LabelControl : UserControl
    {
        public string Text { get; set; }

        protected override void Render(HtmlTextWriter writer)
        {
            writer.Write("<span class=\"dnnLabel\">" + HttpUtility.HtmlEncode(Text) + "</span>");
        }
    }
}

namespace DotNetNuke.Framework
{
    using System;
    using System.Configuration;
    using System.Web.UI;
    using DotNetNuke.Entities.Modules;
    using DotNetNuke.Entities.Users;

    /// <summary>
    /// Makes the user named by ?user= current (none: anonymous) and loads the module view with
    /// the module settings found in web.config.
    /// </summary>
    public class DefaultPage : Page
    {
        private const string MODULECONTROL = "~/DesktopModules/SharePointFileExplorer/ViewFileExplorer.ascx";
        private static readonly string[] moduleSettings = { "SP_SELECTEDURL", "SP_DOMAIN" };

        protected override void OnInit(EventArgs e)
        {
            string username = Request.QueryString["user"];
            if (!string.IsNullOrEmpty(username))
                Context.Items[UserController.CURRENTUSER] = UserController.GetUserByName(0, username);

            PortalModuleBase module = (PortalModuleBase)LoadControl(MODULECONTROL);
            module.ID = "SharePointFileExplorer";
            foreach (string setting in moduleSettings)
            {
                if (ConfigurationManager.AppSettings[setting] != null)
                    module.Settings[setting] = ConfigurationManager.AppSettings[setting];
            }
            Form.Controls.Add(module);
            base.OnInit(e);
        }
    }
}
