/*
 * Shows a user's SharePoint document libraries in a Telerik file explorer inside a DotNetNuke
 * module. Page_Load reads the site URL and domain from module settings. It then takes SharePoint
 * credentials either from the user's profile (kept across visits) or from session entries (kept
 * for this session only), decrypts them and hands them to BindSPInformation, which asks
 * SharePointController for the libraries and configures the explorer. The credential form's button
 * stores new encrypted credentials in one of those two places and redirects, so the next Page_Load
 * uses them; logout clears them the same way. The session dictionaries are keyed by the DNN
 * username.
 */
namespace QUALEFEN.Modules.SharePointFileExplorer {
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Web;
    using System.Web.UI;
    using System.Web.UI.WebControls;
    using Telerik.Web.UI;
    using DotNetNuke.Entities.Users;
    using DotNetNuke.Entities.Modules;
    using DotNetNuke.Security;
    using DotNetNuke.Entities.Host;
    using DotNetNuke.UI.UserControls;
    using SharePoint;

    public class ViewFileExplorer : PortalModuleBase {

        #region constant variables
            /// <summary>
            /// Bytes in one mebibyte (1024 × 1024); BindSPInformation multiplies it by 6 to set the
            /// upload limit.
            /// </summary>
            private const int MBYTE = 1048576;
            /// <summary>
            /// Skin name applied when the "gray" entry is picked in the skin combo box.
            /// </summary>
            private const string SKIN = "Telerik";
        #endregion

        #region controls
            protected Panel panelUserInformation;
            protected LabelControl lblSharePointSite;
            protected TextBox tbSharePointSite;
            protected LabelControl lblModuleUserName;
            protected TextBox tbModuleUserName;
            protected RequiredFieldValidator valModuleUserName;
            protected LabelControl lblModulePassword;
            protected TextBox tbModulePassword;
            protected RequiredFieldValidator valModulePassword;
            protected LabelControl lblRememberInfo;
            protected CheckBox chkBoxRememberInfo;
            protected LinkButton btnShowDocumentLibraries;
            protected Panel panelFileExplorer;
            protected RadComboBox comboboxSkins;
            protected RadFileExplorer fileExplorerSP;
            protected LinkButton btnLogout;
            protected Panel panelHintMessage;
            protected LabelControl lblHintMessageLog;
            protected TextBox tbHintMessage;
        #endregion

        #region encrypt
            /// <summary>
            /// Read once per application domain and shared by EncryptInformation and
            /// DecryptInformation, so anything stored encrypted has to be decrypted under the same
            /// host value.
            /// </summary>
            private static readonly string encryptionKey = DotNetNuke.Entities.Host.Host.GUID; 
            private static readonly PortalSecurity portalSecurity = new PortalSecurity();
        #endregion

        #region used for information switch in sessions 
            /// <summary>
            /// Domain kept in session; the getter returns an empty string rather than null when
            /// nothing has been stored.
            /// </summary>
            public string TempSPDomain {
                get {
                    if (Session["TempSPDomain"] != null) 
                        return (string)Session["TempSPDomain"];
                    else
                        return string.Empty;
                }
                set { 
                    Session["TempSPDomain"] = value;
                }
            }
    
            /// <summary>
            /// Encrypted user names held for the session, keyed by DNN username. When the session
            /// slot is empty the getter returns a new dictionary mapping the current user to an
            /// empty string without storing it, so changes made to that returned instance are lost;
            /// assign the property to keep them.
            /// </summary>
            public Dictionary<string, string> TempSPUserName {
                get {
                    if (Session["TempSPUserName"] == null) {
                        return new Dictionary<string, string>() { { 
                            UserInfo.Username, "" 
                        } }; 
                    }
    
                    return (Dictionary<string, string>)Session["TempSPUserName"];
                }
                set { 
                    Session["TempSPUserName"] = value; 
                }
            }
    
            /// <summary>
            /// Same pattern as TempSPUserName, for the encrypted password; assigning null empties
            /// the slot and the getter falls back to the current user with an empty string.
            /// </summary>
            public Dictionary<string, string> TempSPPassword {
                get {
                    if (Session["TempSPPassword"] == null) {
                        return new Dictionary<string, string>() {{
                            UserInfo.Username, "" 
                        }}; 
                }
                    return (Dictionary<string, string>)Session["TempSPPassword"];
                }
                set { 
                    Session["TempSPPassword"] = value; 
                }
            }

            /// <summary>
            /// Per-user flag: true means the credentials live in the session entries (entered
            /// without "remember"), false means the profile is the source. An empty slot yields a
            /// fresh dictionary with false for the current user, so ContainsKey on the current
            /// username is true in that case.
            /// </summary>
            public Dictionary<string, bool> TempCredential {
                get {
                    if (Session["TempCredential"] == null) {
                        return new Dictionary<string, bool>() { { 
                            UserInfo.Username, false 
                        } }; 
                }
                    return (Dictionary<string,bool>) Session["TempCredential"];
                }
                set { 
                    Session["TempCredential"] = value; 
                }
            }
        #endregion

        #region page load section
            protected void Page_Load(object sender, EventArgs e) {
                // Both casts yield null when a setting is absent, which sends control to the
                // "module needs to be set" message.
                string objSelectedSPUrl = (string) Settings["SP_SELECTEDURL"];
                string objSPDomain = (string) Settings["SP_DOMAIN"];
                try {
                    if (objSelectedSPUrl != null && objSPDomain != null) {
                        if (!string.IsNullOrEmpty(UserInfo.Username)) {
                            panelHintMessage.Visible = false;
                            // Profile values hold encrypted text written by
                            // btnShowDocumentLibraries_OnClick; an empty value in either means
                            // credentials were not remembered or were cleared by logout.
                            string username = UserInfo.Profile.GetPropertyValue("SPUserName");
                            string password = UserInfo.Profile.GetPropertyValue("SPPassword");

                            if (string.IsNullOrEmpty(username) || string.IsNullOrEmpty(password)) {
                                panelUserInformation.Visible = true;
                                tbSharePointSite.Text = objSelectedSPUrl;
                                // Session credentials are used only when the flag is true; when it
                                // is false the credential form simply stays visible for input.
                                if (TempCredential.ContainsKey(UserInfo.Username)) {
                                    if (TempCredential[UserInfo.Username] && !chkBoxRememberInfo.Checked)
                                        BindSPInformation(DecryptInformation(TempSPUserName[UserInfo.Username]), DecryptInformation(TempSPPassword[UserInfo.Username]), objSPDomain, objSelectedSPUrl);
                                }
                            }
                            else {
                                // Profile values are stored encrypted, so they are decrypted
                                // before being used to connect. A later session has no domain
                                // yet, and the explorer's content provider reads it from there.
                                TempSPDomain = objSPDomain;
                                BindSPInformation(DecryptInformation(username), DecryptInformation(password), objSPDomain, objSelectedSPUrl);
                            }
                        }
                        else {
                            // Visitors without a DNN username see only the hint and no credential
                            // form.
                            panelHintMessage.Visible = true;
                            panelUserInformation.Visible = false;
                            tbHintMessage.Text = "Please login using your DNN account first...";
                        }
                    }
                    else {
                        panelHintMessage.Visible = true;
                        tbHintMessage.Text = "Module needs to be set first...\nPlease contact Administrator to set it";
                    }
                }
                catch (Exception ex) {
                    // Any failure, including exceptions rethrown from BindSPInformation, ends
                    // here: the explorer is hidden and the credential form is shown again with the
                    // exception message.
                    panelHintMessage.Visible = true;
                    panelUserInformation.Visible = true;
                    panelFileExplorer.Visible = false;
                    tbHintMessage.Text = "Error happened...\n" + ex.Message;
                    // When the failing credentials came from the session, the user name is
                    // restored into the form and the flag is cleared, so the next load does not
                    // retry them automatically; after the null assignment the getter falls back to
                    // false.
                    if (TempCredential.ContainsKey(UserInfo.Username) && TempCredential[UserInfo.Username]) {
                        tbModuleUserName.Text = DecryptInformation(TempSPUserName[UserInfo.Username]);
                        TempCredential = null;
                    }
                    else {
                        // Otherwise the prefill comes from the decrypted profile user name.
                        tbModuleUserName.Text = DecryptInformation(UserInfo.Profile.GetPropertyValue("SPUserName"));
                    }
                }
            }
        #endregion

        #region private methods
            /// <summary>
            /// BindSPInformation method
            /// </summary>
            private void BindSPInformation(string username, string password, string objSPDomain, string objSelectedSPUrl) {
                try {
                    // Callers pass credentials that are already decrypted.
                    SharePointController objSharePointController = new SharePointController(username, password, objSPDomain, objSelectedSPUrl);
                    // A null library list and an empty one both produce an empty path list and so
                    // take the "no document library" branch.
                    List<string> viewPaths = PreparePaths(objSelectedSPUrl, objSharePointController.SPGetDocumentLibraries());
                    if (viewPaths.Count > 0) {
                        panelFileExplorer.Visible = true;
                        panelUserInformation.Visible = false;
                        panelHintMessage.Visible = false;
                        // The explorer loads its items through SPContentProvider, named by
                        // assembly-qualified type; the same path list is used for viewing,
                        // uploading and deleting, so upload and delete are offered in every listed
                        // library.
                        fileExplorerSP.Configuration.ContentProviderTypeName = typeof(SPContentProvider).AssemblyQualifiedName;
                        fileExplorerSP.Configuration.ViewPaths = viewPaths.ToArray();
                        fileExplorerSP.Configuration.UploadPaths = viewPaths.ToArray();
                        fileExplorerSP.Configuration.DeletePaths = viewPaths.ToArray();
                        // 6 × 1,048,576 = 6,291,456 bytes.
                        fileExplorerSP.Configuration.MaxUploadFileSize = 6 * MBYTE;
                        // Runs on every successful bind; AddGridColumn removes an existing column
                        // of the same name first, so repeated loads do not duplicate the two
                        // columns.
                        AddOwnerAndModificationColumns();
                    }
                    else {
                        panelUserInformation.Visible = true;
                        panelHintMessage.Visible = true;
                        panelFileExplorer.Visible = false;
                        tbHintMessage.Text = "Sorry...\nYou don't have any document library under site: " + objSelectedSPUrl;
                        // Prefills the user name from whichever store the credentials came from:
                        // the session when the flag is true, otherwise the profile.
                        if (TempCredential[UserInfo.Username]) {
                            tbModuleUserName.Text = DecryptInformation(TempSPUserName[UserInfo.Username]);
                        }
                        else {
                            tbModuleUserName.Text = DecryptInformation(UserInfo.Profile.GetPropertyValue("SPUserName"));
                        }
                    }
                }
                catch {
                    // Rethrows unchanged, so the catch in Page_Load shows the message.
                    throw;
                }
            }

            /// <summary>
            /// PreparePaths method
            /// </summary>
            private List<string> PreparePaths(string sharepointUrl, List<string> documentLibraries) {
                // Turns each library name into a path under the site URL. Example: URL "site" with
                // libraries ["Docs", "Lists"] gives "site/Docs" and "site/Lists"; a URL already
                // ending in "/" gets no second slash.
                List<string> sharePointPath = new List<string>();
                if (!sharepointUrl.EndsWith("/")) sharepointUrl += "/";
                if (documentLibraries != null) {
                    foreach (string documentLibrary in documentLibraries) {
                        sharePointPath.Add(sharepointUrl + documentLibrary);
                    }
                }
                return sharePointPath;
            }

            /// <summary>
            /// AddGridColumn method
            /// </summary>
            private void AddGridColumn(string name, string uniqueName, bool sortable) {
                // Removing first makes repeated calls end with one column: calling it twice with
                // "OwnerName" leaves a single OwnerName column.
                this.RemoveGridColumn(uniqueName);
                GridTemplateColumn column = new GridTemplateColumn();
                column.HeaderText = name;
                // Without a sort expression the column is not sortable; both current callers pass
                // false.
                if (sortable) column.SortExpression = uniqueName;
                column.UniqueName = uniqueName;
                // The column binds to the data field whose name matches its unique name.
                column.DataField = uniqueName;
                fileExplorerSP.Grid.Columns.Add(column);
            }

            /// <summary>
            /// RemoveGridColumn method
            /// </summary>
            private void RemoveGridColumn(string uniqueName) {
                // The Safe lookup returns null for an absent column instead of throwing, so the
                // first bind passes this check without error.
                if (fileExplorerSP.Grid.Columns.FindByUniqueNameSafe(uniqueName) != null) {
                    fileExplorerSP.Grid.Columns.Remove(fileExplorerSP.Grid.Columns.FindByUniqueName(uniqueName));
                }
            }

            private void AddOwnerAndModificationColumns() {
                AddGridColumn("Modification Date", "ModificationDate", false);
                AddGridColumn("Owner Name", "OwnerName", false);
            }
        #endregion

        #region private events
            /// <summary>
            /// btnShowDocumentLibraries_OnClick event
            /// </summary>
            protected void btnShowDocumentLibraries_OnClick(object sender, EventArgs e) {
                // Fresh dictionaries replace the session dictionaries when assigned, dropping any
                // entries held for other usernames.
                Dictionary<string, bool> objCredential = new Dictionary<string, bool>();
                Dictionary<string, string> objSPUserName = new Dictionary<string, string>();
                Dictionary<string, string> objSPPassword = new Dictionary<string, string>();

                // Checked: credentials go into the profile and the session flag is set false, so
                // Page_Load takes the profile branch. Unchecked: they go encrypted into the
                // session with the flag true.
                if (chkBoxRememberInfo.Checked) {
                    objCredential.Clear();
                    objCredential.Add(UserInfo.Username, false);
                    TempCredential = objCredential;

                    // TrimEnd strips trailing whitespace only; leading spaces are kept in both
                    // user name and password.
                    UserInfo.Profile.SetProfileProperty("SPUserName", EncryptInformation(tbModuleUserName.Text.TrimEnd()));
                    UserInfo.Profile.SetProfileProperty("SPPassword", EncryptInformation(tbModulePassword.Text.TrimEnd()));
                    // Saves the changed profile properties for this portal.
                    UserController.UpdateUser(PortalId, UserInfo);
                    TempSPDomain = (string)Settings["SP_DOMAIN"];
                }
                else {
                    objCredential.Clear();
                    objSPUserName.Clear();
                    objSPPassword.Clear();

                    objCredential.Add(UserInfo.Username, true);
                    objSPUserName.Add(UserInfo.Username, EncryptInformation(tbModuleUserName.Text.TrimEnd()));
                    objSPPassword.Add(UserInfo.Username, EncryptInformation(tbModulePassword.Text.TrimEnd()));
                    TempCredential = objCredential;
                    TempSPUserName = objSPUserName;
                    TempSPPassword = objSPPassword;
                    TempSPDomain = (string)Settings["SP_DOMAIN"];
                }
                // Redirecting to the same URL starts a new request, where Page_Load picks up the
                // stored credentials instead of the posted form.
                Response.Redirect(Request.Url.PathAndQuery);
            }

            /// <summary>
            /// Every stored credential, in profile or session, passes through this pair, which uses
            /// the shared PortalSecurity instance and host key.
            /// </summary>
            private string EncryptInformation(string information) {
                return portalSecurity.Encrypt(encryptionKey, information);
            }

            private string DecryptInformation(string information) {
                return portalSecurity.Decrypt(encryptionKey, information);
            }

            protected void btnLogout_OnClick(object sender, EventArgs e) {
                // Profile credentials take precedence: if both are set, only they are cleared and
                // the session entries stay; otherwise the session entries are cleared.
                if (!string.IsNullOrEmpty(UserInfo.Profile.GetPropertyValue("SPUserName"))
                    && !string.IsNullOrEmpty(UserInfo.Profile.GetPropertyValue("SPPassword"))) {
                    UserInfo.Profile.SetProfileProperty("SPUserName", string.Empty);
                    UserInfo.Profile.SetProfileProperty("SPPassword", string.Empty);
                    UserController.UpdateUser(PortalId, UserInfo);
                }
                else {
                    // Setting null empties the session slots; the getters then return defaults of
                    // an empty string and false.
                    TempSPUserName = null;
                    TempSPPassword = null;
                    TempCredential = null;
                }
                // Redirect so Page_Load runs again with the cleared credentials.
                Response.Redirect(Request.Url.PathAndQuery);
            }

            protected void comboboxSkins_OnSelectedIndexChanged(object sender, RadComboBoxSelectedIndexChangedEventArgs e) {
                if (comboboxSkins.SelectedItem != null) {
                    // Comparison is case-insensitive through ToLower; any other item text leaves
                    // the skin unchanged.
                    if (comboboxSkins.SelectedItem.Text.ToLower() == "gray") fileExplorerSP.Skin = SKIN;
                    if (comboboxSkins.SelectedItem.Text.ToLower() == "blue") fileExplorerSP.Skin = "Office2007";
                    if (comboboxSkins.SelectedItem.Text.ToLower() == "darkblue") fileExplorerSP.Skin = "Web20";
                }
            }
        #endregion
    }
}
