/*
 * Handles sign-in, sign-out and password changes through Nancy routes registered in the
 * constructor. A login post is checked in this order: the failed-login lockout, then the
 * configured guest account, then the configured admin account, then stored users. A successful
 * login goes through LoginAndRedirect, which puts the user in the session and issues the
 * forms-authentication cookie. The change-password post reads that session user back, or falls
 * back to the authenticated user, and verifies the current password. ChangePassword then stores
 * the new hash, and the route clears the user's forced change-password flag.
 */
using System;
using System.Linq;
using Nancy;
using Nancy.Authentication.Forms;
using Nancy.ModelBinding;
using Nancy.Security;
using CALLAREL.Cryptography;
using CALLAREL.PhotoTag.Data.Interfaces;
using CALLAREL.PhotoTag.Data.Repositories;
using CALLAREL.PhotoTag.Domain;
using CALLAREL.PhotoTag.WebSite.Infrastructure;
using CALLAREL.PhotoTag.WebSite.Models;
using CALLAREL.Contracts;

namespace CALLAREL.PhotoTag.WebSite.Modules
{
    /// <summary>
    /// Responds to account/login, logout, pending, denied and changePassword requests.
    /// </summary>
    public class AccountModule : NancyModule
    {

        #region "Constructor and supporting properties and methods"

        /// <summary>
        /// Constructs the NancyModule by initializing routes for account/login, account/logout, 
        /// account/pending, account/denied, and account/changePassword requests.
        /// </summary>
        /// <param name="webSiteConfiguration">An instance of the IWebSiteConfiguration interface, provided through dependency injection,
        /// that is used to expose web site configuration settings.</param>
        /// <param name="repositoryManager">An instance of the IWebRepositoryManager interface, provided through dependency injection,
        /// that is used to expose data repository instances.</param>
        /// <param name="logger">An instance of the IAppLog interface, provided through dependency injection,
        /// that allows logging messages to the Trace output.</param>
        public AccountModule(IWebSiteConfiguration webSiteConfiguration, IWebRepositoryManager repositoryManager, IAppLog logger)
        {
            // The configuration is kept in a field because LoginAndRedirect and
            // GetOtherLoginOptions run outside this constructor and still need it.
            _webSiteConfiguration = webSiteConfiguration;
            _appUserRepository = repositoryManager.GetRepository<AppUserRepository, AppUser>(false, true, true);
            _logger = logger;

            #region "Get account/login"

            // Renders an empty login form; the remember-me option shows only when
            // RememberLoginDays is above zero, so a setting of 0 hides it.
            Get["/account/login"] = _ =>
            {
                return View["login", new
                {
                    Message = "",
                    OtherLogins = GetOtherLoginOptions(),
                    ShowRememberMe = (webSiteConfiguration.Section.RememberLoginDays > 0),
                    Username = ""
                }];
            };

            #endregion

            #region "Post account/login"

            Post["/account/login"] = _ =>
            {
                LoginParams loginParams = this.Bind();

                // The invalid-credentials text is the default, so any path that neither returns
                // nor sets another message ends with it, including an unknown user name.
                string invalidCredentialsMessage = "User name/password is incorrect.";
                string accountLockedOutMessage = "Login attempts exceeded. Please try again later.";
                string message = invalidCredentialsMessage;

                // Check to see if a locked out account or IP number.
                if (FailedLogins.TooManyFailedLogins(this.Request.ClientIPAddress(), loginParams.Username))
                {
                    // A locked-out IP or user name gets the lockout text without its password
                    // being checked at all.
                    message = accountLockedOutMessage;
                }
                else if (loginParams.Username.Equals(webSiteConfiguration.Section.GuestUserName, StringComparison.CurrentCultureIgnoreCase))
                {
                    // The guest and admin names are matched case-insensitively before any
                    // repository lookup, so a stored user with either name never reaches the store
                    // check. Their passwords are validated against hashes held in configuration.
                    if (PasswordHash.ValidatePassword(loginParams.Password, webSiteConfiguration.Section.GuestPassword))
                    {
                        // A correct guest password on a disabled guest account gets its own
                        // message and is not counted as a failed login.
                        if (webSiteConfiguration.Section.AllowGuestLogon)
                        {
                            // The guest gets the configured GuestId and no roles, while the admin
                            // below gets the Admin role.
                            WebAppUser guestUser = new WebAppUser(webSiteConfiguration.Section.GuestId, loginParams.Username, false, new string[0]);

                            _logger.LogInformation(LogCats.WebsiteAndAlert, "Login successful: {0}.", loginParams.Username);

                            return LoginAndRedirect(loginParams, guestUser);
                        }

                        message = "Guest account has been disabled.";
                    }
                    else
                    {
                        // ReportFailedLogin records the failure; when it returns true the account
                        // is treated as now locked, so the warning and the shown message switch to
                        // the lockout text.
                        if (FailedLogins.ReportFailedLogin(this.Request.ClientIPAddress(), loginParams.Username))
                        {
                            _logger.LogWarning(LogCats.WebsiteAndAlert, "User account locked: {0}.", loginParams.Username);

                            message = accountLockedOutMessage;  //Account locked.
                        }

                        _logger.LogWarning(LogCats.Website, "Login invalid: {0}.", loginParams.Username);
                    }
                }
                else if (loginParams.Username.Equals(webSiteConfiguration.Section.AdminUserName, StringComparison.CurrentCultureIgnoreCase))
                {
                    // Unlike the guest, the admin account has no enabled switch: a matching
                    // password always signs in, with the Admin role.
                    if (PasswordHash.ValidatePassword(loginParams.Password, webSiteConfiguration.Section.AdminPassword))
                    {
                        WebAppUser adminUser = new WebAppUser(webSiteConfiguration.Section.AdminId, loginParams.Username, false, new string[] { "Admin" });

                        _logger.LogInformation(LogCats.WebsiteAndAlert, "Login successful: {0}.", loginParams.Username);

                        return LoginAndRedirect(loginParams, adminUser);
                    }
                    else
                    {
                        // Same failed-login handling as the guest branch above.
                        if (FailedLogins.ReportFailedLogin(this.Request.ClientIPAddress(), loginParams.Username))
                        {
                            _logger.LogWarning(LogCats.WebsiteAndAlert, "User account locked: {0}.", loginParams.Username);

                            message = accountLockedOutMessage;  //Account locked.
                        }

                        _logger.LogWarning(LogCats.Website, "Login invalid: {0}.", loginParams.Username);

                    }


                }
                else
                {
                    RepositoryResultSingle<AppUser> appUserResult;
                    // Stored users are looked up by a UserId equal to the typed name; no match
                    // leaves HasValue false and the default message, and no failed login is
                    // reported.
                    appUserResult = _appUserRepository.Single(u => u.UserId == loginParams.Username);

                    // A repository error skips the password check and shows a generic message
                    // instead of the credentials message.
                    if (appUserResult.NoErrors)
                    {
                        if (appUserResult.HasValue)
                        {
                            if (PasswordHash.ValidatePassword(loginParams.Password, appUserResult.Entity.Password))
                            {
                                // A correct password on a disabled account is not counted as a
                                // failure; the user is told the account awaits approval.
                                if (appUserResult.Entity.Enabled)
                                {
                                    WebAppUser webAppUser = new WebAppUser(appUserResult.Entity);

                                    _logger.LogInformation(LogCats.WebsiteAndAlert, "Login successful: {0}.", loginParams.Username);

                                    // The stored ChangePassword flag decides whether the sign-in
                                    // lands on the change-password page instead of the home page.
                                    return LoginAndRedirect(loginParams, webAppUser, appUserResult.Entity.ChangePassword);
                                }
                                else
                                {
                                    message = "Your account needs to be approved by the Admin.";
                                }
                            }
                            else
                            {
                                if (FailedLogins.ReportFailedLogin(this.Request.ClientIPAddress(), loginParams.Username))
                                {
                                    _logger.LogWarning(LogCats.WebsiteAndAlert, "User account locked: {0}.", loginParams.Username);

                                    message = accountLockedOutMessage;  //Account locked.
                                }

                                _logger.LogWarning(LogCats.Website, "Login invalid: {0}.", loginParams.Username);

                            }
                        }
                    }
                    else
                    {
                        message = "An error occurred. Check error logs.";
                    }

                }

                // Every failed path re-renders the form with the typed user name kept, so only the
                // password has to be entered again.
                return View["login", new
                {
                    Message = message,
                    OtherLogins = GetOtherLoginOptions(),
                    ShowRememberMe = (webSiteConfiguration.Section.RememberLoginDays > 0),
                    Username=loginParams.Username
                }];
            };

            #endregion

            #region "Get account/logout"

            Get["/account/logout"] = _ =>
            {
                // Logout needs a signed-in user; Nancy's Logout then clears the
                // forms-authentication cookie and redirects to the site root.
                this.RequiresAuthentication();

                return this.Logout("~/");
            };

            #endregion

            #region "Get account/pending"

            Get["/account/pending"] = _ =>
            {
                return View["pending"];
            };

            #endregion

            #region "Get account/denied"

            Get["/account/denied"] = _ =>
            {
                return View["denied"];
            };

            #endregion

            #region "Get account/changePassword"

            Get["/account/changePassword"] = _ =>
            {
                this.RequiresAuthentication();

                return View["changePassword", new { Message="" }];
            };

            #endregion

            #region "Post account/changePassword"

            Post["/account/changePassword"] = _ =>
            {
                // Only an authenticated user may change a password.
                this.RequiresAuthentication();

                string errorMessage = "";

                // Declared outside the try so the success branch below can use it. It stays null
                // if binding throws, but that path always sets errorMessage, so it is never
                // dereferenced then.
                RepositoryResultSingle<AppUser> userResult = null;

                try
                {



                    PasswordChange passwordInfo = this.Bind();

                    // Reads the user stored in session by LoginAndRedirect; once that session is gone
                    // (a remembered sign-in), the user that forms authentication mapped is used.
                    WebAppUser currentUser = (WebAppUser)(this.Request.Session["AppUser"]) ?? (WebAppUser)this.Context.CurrentUser;

                    //Get server instance of AppUser (i.e. use EntityFramework)
                    userResult = _appUserRepository.Single(u => u.WebUserId == currentUser.WebUserId);

                    // A missing user and a wrong current password both give the same message; the
                    // entity is null-checked before its hash is read.
                    if (userResult.Entity != null && PasswordHash.ValidatePassword(passwordInfo.CurrentPassword, userResult.Entity.Password))
                    {
                        // The bool result is not needed here, because ChangePassword leaves
                        // errorMessage empty only when the new hash was saved.
                        ChangePassword(userResult.Entity, passwordInfo, ref errorMessage);

                    }
                    else
                    {
                        errorMessage = "Incorrect password";
                    }


                }
                catch (Exception)
                {
                    // Any exception from binding, lookup or saving becomes a generic message on
                    // the form instead of an error page.
                    errorMessage = "An error occurred. Please contact support.";
                }

                // An empty message means ChangePassword succeeded, so userResult and its entity
                // are set at this point.
                if (errorMessage == "")
                {
                    // The forced change-password flag is cleared only after the new hash is saved,
                    // and the entity is saved again to persist the flag.
                    userResult.Entity.ChangePassword = false;
                    _appUserRepository.Update(userResult.Entity, false);
                    return Response.AsRedirect("~/");
                }
                else
                {
                    return View["changePassword", new { Message = errorMessage }];
                }
            };

            #endregion



        }

        #endregion

        #region "Properties"

        /// <summary>
        /// Set once in the constructor and read by the route handlers and helper methods.
        /// </summary>
        IWebSiteConfiguration _webSiteConfiguration;

        IAppUserRepository _appUserRepository;

        IAppLog _logger;

        #endregion

        #region "Methods"

        #region "LoginAndRedirect"

        /// <summary>
        /// Marks the user as signed in for this request, keeps them in the session under AppUser
        /// for the change-password route, and issues the forms-authentication cookie.
        /// </summary>
        private dynamic LoginAndRedirect(LoginParams loginParams, WebAppUser user, bool changePassword=false)
        {
            this.Context.CurrentUser = user;
            this.Request.Session["AppUser"] = user;


            // A null expiry gives a cookie that lasts only for the browser session; with
            // remember-me and RememberLoginDays of 14, the cookie expires 14 days from now.
            DateTime? expiration = null;

            if (loginParams.RememberMe)
            {
                expiration = DateTime.Now.AddDays(_webSiteConfiguration.Section.RememberLoginDays);
            }

            string redirectTo = "~/";

            if (changePassword)
            {
                redirectTo = "~/account/changePassword";
            }

            // Calls Nancy's forms-authentication extension of the same name, keyed by WebUserId.
            // redirectTo is the fallback used when the request carries no return URL.
            return this.LoginAndRedirect(user.WebUserId, expiration, redirectTo);
        }

        #endregion

        #region "GetOtherLoginOptions"

        /// <summary>
        /// Gets an object that has properties that define which other login options to offer the user.
        /// </summary>
        /// <returns>An instance of the OtherLoginOptions model class.</returns>
        private OtherLoginOptions GetOtherLoginOptions()
        {
            // Each flag comes from the Enabled setting of the provider under that key; the Live
            // option reads the WindowsLive entry.
            AuthProviderCollection authProviders = _webSiteConfiguration.Section.AuthProviders;

            OtherLoginOptions loginOptions = new OtherLoginOptions
            {
                FaceBook = authProviders["FaceBook"].Enabled,
                Google = authProviders["Google"].Enabled,
                Twitter = authProviders["Twitter"].Enabled,
                Live = authProviders["WindowsLive"].Enabled
            };

            return loginOptions;
        }

        #endregion

        #region "ChangePassword"

        /// <summary>
        /// Changes the user password.
        /// </summary>
        /// <param name="user">An instance of the AppUser class that represents
        /// the current user.</param>
        /// <param name="passwordInfo">An instance of the PasswordChange
        /// model class.</param>
        /// <param name="message">Receives an error message when the password is not changed.</param>
        /// <returns>True if the password was changed; otherwise false.</returns>
        protected bool ChangePassword(AppUser user, PasswordChange passwordInfo, ref string message)
        {
            // Cleared first so the caller can treat an empty message as success.
            message = "";

            // A hash is salted, so the new password is checked against the stored hash.
            string hashPassword = PasswordHash.CreateHash(passwordInfo.NewPassword);

            // Reusing the current password is refused before anything is changed or saved.
            if (PasswordHash.ValidatePassword(passwordInfo.NewPassword, user.Password))
            {
                message = "Password cannot be the same as previous password.";
                return false;
            }

            user.Password = hashPassword;

            // The entity already carries the new hash; a repository error's message is passed back
            // to the route and shown on the form.
            RepositoryResult result = _appUserRepository.Update(user, true);

            if (!result.NoErrors)
            {
                message = result.Message;
                return false;
            }

            return true;
        }

        #endregion

        #endregion

    }
}
