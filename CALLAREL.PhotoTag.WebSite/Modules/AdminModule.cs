/*
 * Defines the administrative JSON API over app users: search, list, fetch by id, delete, update,
 * create, and a password-change route. Each route is a Nancy lambda registered in the constructor.
 * It reads the shared `_appUserRepository`, copies the repository outcome into a `DataResult` or
 * `DataListResult` wrapper, picks a status code, and returns JSON. Every route except
 * `changePassword` demands the `Admin` claim up front. `changePassword` only requires
 * authentication, and asks for `Admin` when one user resets another's password.
 */
using System;
using Nancy.Security;
using CALLAREL.Contracts;
using CALLAREL.PhotoTag.WebSite.Infrastructure;
using Nancy;
using CALLAREL.PhotoTag.Data;
using CALLAREL.PhotoTag.Data.Interfaces;
using CALLAREL.PhotoTag.Data.Repositories;
using CALLAREL.PhotoTag.Domain;
using CALLAREL.PhotoTag.Dto;
using CALLAREL.Cryptography;
using Nancy.ModelBinding;
using CALLAREL.PhotoTag.WebSite.Models;
using AppUser = CALLAREL.PhotoTag.Domain.AppUser;
namespace CALLAREL.PhotoTag.WebSite.Modules
{
	public class AdminModule : AccountModule
	{
		/// <summary>
		/// Fetched once in the constructor and shared by every route lambda of this module
		/// instance.
		/// </summary>
		private IAppUserRepository _appUserRepository;
		/// <summary>
		/// Guards the delete route so its lookup and delete run as one step for callers going
		/// through this instance.
		/// </summary>
		private object _locker = new object();

		#region Constructors and Destructors

		public AdminModule (IWebSiteConfiguration webConfiguration, IWebRepositoryManager repositoryManager, IAppLog logger)
			: base (webConfiguration, repositoryManager, logger)
		{
			_appUserRepository = repositoryManager.GetRepository<AppUserRepository, AppUser> ();

			Get ["/api/users/search/{keywords}"] = parameters => {
				this.RequiresClaims(new[] { "Admin" });

				var returnCode = HttpStatusCode.OK;

				var result = new DataListResult<AppUser, Dto.AppUser>();

				string keywords = parameters.keywords;

				// Repository errors are not thrown here; they are reported through `NoErrors` and
				// turned into a 500 below, while the wrapper still carries whatever list came
				// back.
				var repositoryResult = _appUserRepository.SearchUsers(keywords);

				result.FromRepositoryResultList(repositoryResult);

				if (!repositoryResult.NoErrors)
				{
					returnCode = HttpStatusCode.InternalServerError;
				}

				return Response.AsJson(result, returnCode);
			};

			Get ["/api/users"] = parameters => {
				this.RequiresClaims(new[] { "Admin" });

				var returnCode = HttpStatusCode.OK;

				var result = new DataListResult<AppUser, Dto.AppUser>();

				var repositoryResult = _appUserRepository.GetAll();

				result.FromRepositoryResultList(repositoryResult);

				if (!repositoryResult.NoErrors)
				{
					returnCode = HttpStatusCode.InternalServerError;
				}

				return Response.AsJson(result, returnCode);
			};

			Get ["/api/users/{userId}"] = parameters => {
				this.RequiresClaims(new[] { "Admin" });

				var result = new DataResult<AppUser, Dto.AppUser>();

				var returnCode = HttpStatusCode.OK;

				int userId;
			    // The route value is parsed as text, so a non-numeric segment like "abc" yields
			    // 400 before any repository call.
			    if (!int.TryParse(parameters.userId, out userId))
			    {
			        result.Message = "A valid user Id is required.";
			        result.NoErrors = false;
			        returnCode = HttpStatusCode.BadRequest;
			    }
                else if (userId < 1)
                {
                    result.NoErrors = false;
                    result.Message = "UserId must be greater than 0.";
                    returnCode = HttpStatusCode.BadRequest;
                }
                else
			    {
					var user = _appUserRepository.Single(u => u.AppUserId == userId);

					if (!user.NoErrors)
					{
						returnCode = HttpStatusCode.InternalServerError;
					}

					// This check runs after the error check and overrides it, so a failed lookup
					// that returned no entity answers 404, not 500.
					if (!user.HasValue)
					{
						returnCode = HttpStatusCode.NotFound;
					}

					result.FromRepositoryResultSingle(user);
				}

				return Response.AsJson(result, returnCode);
			};
			
			Delete ["/api/users/{userId}"] = parameters => {
				this.RequiresClaims(new[] { "Admin" });

				var result = new DataResult<AppUser, Dto.AppUser>();
				var returnCode = HttpStatusCode.OK;

				// A missing id gives 400. Otherwise the id is cast to int inside the lock and
				// looked up first, so only an existing entity is passed to `Delete`.
				if (!parameters.userId.HasValue)
				{
					returnCode = HttpStatusCode.BadRequest;
					result.Message = "UserId is required.";
				}
				else
				{
					lock (_locker)
					{
						int userId = (int) parameters.userId;
						var entity = _appUserRepository.Single(u => u.AppUserId == userId);
						if (!entity.NoErrors)
						{
							returnCode = HttpStatusCode.InternalServerError;
							result.Message = entity.Message;
						}

						// When the user is not found and the lookup had no error, nothing is
						// deleted and the reply keeps status 200.
						if (entity.HasValue)
						{
							var response = _appUserRepository.Delete(entity.Entity);
							result.FromRepositoryResult(response);
						}
					}
				}

				return Response.AsJson(result, returnCode);
			};

			Put ["/api/users"] = parameters => {
				this.RequiresClaims(new[] { "Admin" });

				var result = new DataResult<AppUser, Dto.AppUser>();

				var returnCode = HttpStatusCode.OK;

				var user = this.Bind<Dto.AppUser> ();

				if (user == null) {
					returnCode = HttpStatusCode.BadRequest;
					result.Message = "Invalid user body.";
				} else {
					int appUserId = user.Id;

					var appUser = _appUserRepository.Single (a => a.AppUserId == appUserId);

					if (!appUser.NoErrors) {
						returnCode = HttpStatusCode.InternalServerError;
						result.Message = appUser.Message;
					}

					// Only profile and flag fields are copied from the request body. The stored
					// password hash and `WebUserId` stay as loaded.
					if (appUser.HasValue) {
						var updatedUser = appUser.Entity;
						updatedUser.FirstName = user.FirstName;
						updatedUser.LastName = user.LastName;
						updatedUser.Email = user.Email;
						updatedUser.Admin = user.Admin;
						updatedUser.Enabled = user.Enabled;
						updatedUser.ChangePassword = user.ChangePassword;

						// `Update` is skipped when the lookup reported an error, so the 500 and
						// its message are returned instead.
						if (returnCode == HttpStatusCode.OK) {
							var response = _appUserRepository.Update (appUser.Entity);
							result.FromRepositoryResult (response);
						}
					}
				}

				return Response.AsJson (result, returnCode);
			};

			Post ["/api/users"] = parameters => {
				this.RequiresClaims(new[] { "Admin" });

				var result = new DataResult<AppUser, Dto.AppUser>();

				var returnCode = HttpStatusCode.OK;

				var user = this.Bind<Dto.AppUser>();

				if (user == null)
				{
					returnCode = HttpStatusCode.BadRequest;
					result.Message = "Invalid user format.";
				}
				else
				{
					AppUser entity = null;
				    // Converting the DTO and hashing its plain password share one try block. Any
				    // exception from either becomes a 400 carrying the exception text, and the
				    // entity is dropped.
				    try
				    {
				        entity = user.ToEntity();
				        entity.Password = PasswordHash.CreateHash(entity.Password);
				    }
				    catch (Exception e)
				    {
				        result.Message = e.Message;
                        returnCode = HttpStatusCode.BadRequest;
				        entity = null;
				    }

					RepositoryResult response = null;
					if (entity != null)
					{
						// A fresh `WebUserId` is assigned just before insert. The password route
						// later uses it to find the signed-in user.
						entity.WebUserId = Guid.NewGuid();
						response = _appUserRepository.Add(entity);

						if (!response.NoErrors)
						{
							returnCode = HttpStatusCode.InternalServerError ;
							result.Message = response.Message;
						}

						result.FromRepositoryResult(response);
					}

					// `Data` holds the `AppUserId` read from the entity after `Add`, or null when
					// conversion failed.
					result.Data = entity != null ? (object) entity.AppUserId : null;
				}

				return Response.AsJson(result, returnCode);
			};

			Post ["/api/users/changePassword"] = parameters => {
				this.RequiresAuthentication ();
				var returnCode = HttpStatusCode.OK;
				var success = true;
				var message = "";
				var changeInfo = this.Bind<PasswordChange>();
				// A positive `Id` with an empty current password takes the admin reset branch. For
				// example, Id 5 with "" resets user 5, while Id 5 with "old" falls through and
				// changes the caller's own password, ignoring Id.
				if (changeInfo.Id > 0 && string.IsNullOrEmpty(changeInfo.CurrentPassword))
				{
					//admin overriding password
					this.RequiresClaims(new[] { "Admin" });
					var appUserResponse = _appUserRepository.Single(u => u.AppUserId == changeInfo.Id);
					if (appUserResponse.Entity != null)
					{
						// `ChangePassword` comes from the base module. It reports success as its
						// return value and writes any explanation into `message`.
						success = ChangePassword(appUserResponse.Entity, changeInfo, ref message);
					}
					else
					{
						message = "User not found";
						success = false;
					}

				}
				else
				{
					//user is changing own password
					var currentUser = (WebAppUser) Request.Session["AppUser"] ?? (WebAppUser) Context.CurrentUser;
					// The signed-in user is resolved from the session first, then from the Nancy
					// context, and matched by `WebUserId` rather than `AppUserId`.
					var appUserResponse = _appUserRepository.Single(u => u.WebUserId == currentUser.WebUserId);
					// The supplied current password must verify against the stored hash before the
					// change is applied. An unknown user and a wrong password both answer
					// "Incorrect password".
					if (appUserResponse.Entity != null && PasswordHash.ValidatePassword(changeInfo.CurrentPassword, appUserResponse.Entity.Password))
					{
						success = ChangePassword(appUserResponse.Entity, changeInfo, ref message);
					}
					else
					{
						message = "Incorrect password";
						success = false;
					}
				}

				// The status code stays 200 on this route. Failures are signalled only through
				// `Success` and `Message`.
				var results = new {Success = success, Message = message};
				return Response.AsJson(results, returnCode);
			};
		}

		#endregion
	}
}
