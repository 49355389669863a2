#region

using AbCommons.Helper;
using AbCommons.Models;
using PrinoTia.Model.DataTransferObjects;
using AbZip.Serialization;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Management;
using System.Net;
using System.Threading;
using System.Threading.Tasks;

#endregion

namespace PrinoTia.Model.Api
{
	public static class RegistrationApi
	{
		public const String Api = "https://key.example/index.php";
		public const String MethodIsEnabled = "isEnabled";
		public const String MethodIsActivated = "isActivated";
		public const String MethodInsertActivationRequest = "insertActivationRequest";
		public const String MethodLoginCustomer = "loginCustomer";
		public const String MethodIsTokenValid = "isTokenValid";
		public const String MethodResetPassword = "resetPassword";
		public const String ParameterMethod = "method";
		public const String ParameterEmail = "email";
		public const String ParameterUser = "login";
		public const String ParameterPassword = "password";
		public const String ParameterToken = "token";
		public const String ParameterComputerId = "systemId";
		private const String ResponseToMany = "toMany";
		private const String ResponseSuccess = "true";
		private const String ResponseError = "false";
		private const String ResponseContactSupport = "contactSupport";
		private const String ResponseIsvalid = "isvalid";
		private const String JsonCode = "code";
		private const String JsonData = "data";
		private const String JsonToken = "token";
		private const String FirstNameActivationParameter = "firstname";
		private const String LastNameActivationParameter = "lastname";
		private const String AffiliateActivationParameter = "affiliate";
		private const String LanguageCodeActivationParameter = "lang";
		private const String AppShortNameActivationParameter = "appName";
		private const String AppFullNameParameter = "longappid";
		private const String TemplateParameter = "emtemplate";
		private const String UserIdFileName = "ui.xml";
		private const String UserIdZipFile = ".data";
		private const String Password = "ZIP_PASSWORD_PLACEHOLDER";
		private const String Obrotia = "Obrotia";
		public static readonly String UserIdFilePath;
		private static PrinoTia.Model.DataTransferObjects.Registration? _registration;
		private static readonly SemaphoreSlim SendActivationLinkLock;

		static RegistrationApi() 
		{
			UserIdFilePath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), Obrotia, UserIdZipFile);
			SendActivationLinkLock = new SemaphoreSlim(1, 1);
		}

		public static User? GetUser() => Registration.User;

		/// <summary>
		/// Updates an existing user or registers a new one
		/// </summary>
		/// <param name="user">The user to create or update</param>
		/// <returns>True when a user is registered successfully, false when an existing user wasn't updated</returns>
		/// <exception cref="ArgumentException"></exception>
		public static Boolean UpdateOrRegisterUser(User? user)
		{
			if (user == null)
				throw new ArgumentException("parameter: User not valid");

			User? registeredUser = GetUser();
			// ReSharper disable once InvertIf
			// ReSharper disable once ConditionIsAlwaysTrueOrFalse
			// ReSharper disable once HeuristicUnreachableCode
			if (registeredUser == null)
			{
				registeredUser = user;
			}
			else
			{
				Boolean hasChanged = false;
				if (!String.IsNullOrWhiteSpace(user.Email))
				{
					hasChanged = true;
					registeredUser.Email = user.Email;
				}
				if (!String.IsNullOrWhiteSpace(user.FirstName))
				{
					hasChanged = true;
					registeredUser.FirstName = user.FirstName;
				}
				if (!String.IsNullOrWhiteSpace(user.LastName))
				{
					hasChanged = true;
					registeredUser.LastName = user.LastName;
				}
				if (!hasChanged)
					return false;
			}

			Registration.User = registeredUser;
			StoreRegistration();
			return true;
		}

		private static PrinoTia.Model.DataTransferObjects.Registration LoadRegistration()
		{
			PrinoTia.Model.DataTransferObjects.Registration? registration = (PrinoTia.Model.DataTransferObjects.Registration?) ZipedXmlSerializationHelper.DeserializeFromFileInZip(typeof(PrinoTia.Model.DataTransferObjects.Registration), UserIdFileName, UserIdFilePath, Password);
			return registration ?? new PrinoTia.Model.DataTransferObjects.Registration();
		}

        /// <summary>
        /// Stores the Registration. CAUTION!! Considering multithreading!!
        /// While polling the api in only this assembly the user object isn't thread safe!
        /// </summary>
        internal static void StoreRegistration()
		{
			using Mutex mutex = new Mutex(false, "AbCore.PrinoTia");
			// ReSharper disable once InvertIf
			if(mutex.WaitOne())
			{
				ZipedXmlSerializationHelper.SerializeToFileInZip(Registration, UserIdFileName, UserIdFilePath, Password);
				_registration = null;
				mutex.ReleaseMutex();
			}
		}

        /// <summary>
        /// Gets the Registration. CAUTION!! Considering multithreading!!
        /// While polling the api in only this assembly the user object isn't thread safe!
        /// </summary>
        internal static PrinoTia.Model.DataTransferObjects.Registration Registration
		{
			get
			{
				using Mutex mutex = new Mutex(false, "AbCore.PrinoTia");
				if (mutex.WaitOne())
				{
					PrinoTia.Model.DataTransferObjects.Registration? registration = _registration;
					if (registration == null)
					{
						registration = LoadRegistration();
						_registration = registration;
					}
					mutex.ReleaseMutex();
					// ReSharper disable once HeuristicUnreachableCode
					return registration;
				}
                #pragma warning disable CS8603 // Possibly null reference return.
                return null;
                #pragma warning restore CS8603 // Possibly null reference return.
            }
        }

		public static async Task<Boolean> IsUserInNewsletter(String email, String? affiliate)
		{
			if (String.IsNullOrWhiteSpace(email))
				throw new ArgumentException("parameter: email not valid");
			Dictionary<String, String?> requestParameter = new Dictionary<String, String?>
			{
				{ ParameterMethod, MethodIsEnabled },
				{ ParameterEmail, email },
				{ AffiliateActivationParameter, affiliate}
			};
			String? result = await InternetHelper.GetRequest(Api, requestParameter, 15000);

			// ReSharper disable once InvertIf
			// ReSharper disable once HeuristicUnreachableCode
			// ReSharper disable once ConditionIsAlwaysTrueOrFalse
			if (String.IsNullOrWhiteSpace(result))
				return false;
			return Boolean.Parse(result);
		}

		/// <summary>
		/// Resets the password for a given email
		/// </summary>
		/// <param name="user">email to reset. Must be a valid user</param>
		/// <returns>True on success, false when no email was sent. The request failed or no email was passed</returns>
		public static async Task<Boolean> ResetPassword(String user)
		{
			Dictionary<String, String?> requestParameter = new Dictionary<String, String?>
			{
				{ ParameterMethod, MethodResetPassword },
				{ ParameterUser, user }
			};
			String result = await InternetHelper.PostRequest(Api, requestParameter, 15000);
			if(String.IsNullOrWhiteSpace(result))
				return false;

			JObject? jsonObject = JObject.Parse(result);
			if (jsonObject == null)
				return false;
			switch (Int32.Parse(jsonObject[JsonCode]?.ToString() ?? "0"))
			{ 
				case 200:
					return true;
				case 403:
					return false;
				default:
					return false;
			}
		}

		public static async Task<LoginResult> LoginComputer(String user, String password)
		{
			if (String.IsNullOrWhiteSpace(user))
				throw new ArgumentException("parameter: user not valid");
			if (String.IsNullOrWhiteSpace(password))
				throw new ArgumentException("parameter: password not valid");

			Dictionary<String, String?> requestParameter = new Dictionary<String, String?>
				{
				{ ParameterMethod, MethodLoginCustomer },
				{ ParameterComputerId, GetSystemId() },
				{ ParameterUser, user },
				{ ParameterPassword, password }

			};
			String result = await InternetHelper.PostRequest(Api, requestParameter, 15000);
			if (String.IsNullOrWhiteSpace(result))
				return LoginResult.Later;
			JObject? jsonObject = JObject.Parse(result);
			if (jsonObject == null)
				return LoginResult.Later;
			switch (Int32.Parse(jsonObject[JsonCode]?.ToString()?? "0"))
			{
				case 200:
					return LoginSuccessHandler(jsonObject[JsonData]);
				case 403:
					return LoginWrongHandler();
				case 506:
					return LoginContactSupportHandler();
				default:
					return LoginResult.UnhandledError;
			}
		}

		private static LoginResult LoginSuccessHandler(JToken json)
		{
            String? token = (String?)json[JsonToken];

            GetUser()!.Token = token;
			StoreRegistration();
			// ReSharper disable once HeuristicUnreachableCode
			return LoginResult.Success;
		}

		private static LoginResult LoginWrongHandler() => LoginResult.LoginWrong;

		private static LoginResult LoginContactSupportHandler() => LoginResult.ContactSupport;

		public static async Task<Boolean> IsTokenValid()
		{
			String? token = GetUser()?.Token;
			// ReSharper disable once HeuristicUnreachableCode
			// ReSharper disable once ConditionIsAlwaysTrueOrFalse
			if (String.IsNullOrWhiteSpace(token))
				return false;

			Dictionary<String, String?> requestParameter = new Dictionary<String, String?>
				{
				{ ParameterMethod, MethodIsTokenValid },
				{ ParameterUser, GetSystemId() },
				{ ParameterPassword, token }
			};
			String? result = await InternetHelper.PostRequest(Api, requestParameter, 15000);
			if (String.IsNullOrWhiteSpace(result))
				return InvalidToken();
			JObject? jsonObject = JObject.Parse(result);
			if (jsonObject == null)
				return InvalidToken();
			switch (Int32.Parse(jsonObject[JsonCode]?.ToString() ?? "0"))
			{
				case 200:
					return true;
				case 403:
					return InvalidToken();
				default:
					return InvalidToken();
			}
		}

		private static Boolean InvalidToken()
		{
			GetUser()!.Token = null;
			StoreRegistration();
			return false;
		}

		public static String GetSystemId()
		{
			String cpu = GetCpuId();
			String user = GetWindowsUser();

			return HashHelper.CreateMd5HexString(cpu + user + GetUser().AbUserId);

		}

		public static String GetSystemToken()
		{
			Task.Factory.StartNew (IsTokenValid);
			return GetUser()?.Token;
		}

#pragma warning disable CA1416 // This call site is reachable on all platforms. 'ManagementObject.Item[string]' is unsupported on: 'ios', 'maccatalyst', 'tvos'
		private static String GetMacAddress()
		{
			ManagementObjectSearcher objMOS = new ManagementObjectSearcher("SELECT * FROM Win32_NetworkAdapterConfiguration where IPEnabled=true");
			return (from obj in objMOS.Get().Cast<ManagementObject>().OrderBy(obj => obj["IPConnectionMetric"])
					select obj["MACAddress"].ToString()).FirstOrDefault();
		}

		private static String GetCpuId()
		{
			return (from managementObject in
				new ManagementClass("win32_processor").GetInstances().Cast<ManagementBaseObject>()
					select managementObject.Properties["processorID"].Value.ToString()).FirstOrDefault();
		}

		private static String GetWindowsUser()
		{
			ManagementObjectSearcher objMOS = new ManagementObjectSearcher("SELECT UserName FROM Win32_ComputerSystem");
			return (from obj in objMOS.Get().Cast<ManagementBaseObject>() select obj["UserName"].ToString()).FirstOrDefault();
		}
#pragma warning restore CA1416 // This call site is reachable on all platforms. 'ManagementObject.Item[string]' is unsupported on: 'ios', 'maccatalyst', 'tvos'

		public static async Task<Boolean> SendActivationLink(User user, AppInformation appInfo, CultureInfo cultureInfo, String operatingSystem, String? emailTemplateSwitch = "", Boolean forceResend = false)
		{
			if (user == null || String.IsNullOrWhiteSpace(user.Email) || String.IsNullOrWhiteSpace(user.AbUserId))
				throw new ArgumentException("parameter: " + user + " not valid");
			if (appInfo == null || String.IsNullOrWhiteSpace(appInfo.Affiliate) || String.IsNullOrWhiteSpace(appInfo.AppName) || String.IsNullOrWhiteSpace(appInfo.Title))
				throw new ArgumentException("parameter: " + appInfo + " not valid");
			if (cultureInfo == null)
				throw new ArgumentException("parameter cultureInfo not valid");
			if ( String.IsNullOrWhiteSpace(operatingSystem))
				throw new ArgumentException("parameter: " + operatingSystem + " not valid");

			if (WasActivationLinkSendForProgram(appInfo.AppName) && !forceResend)
				return false;

			Dictionary<String, String?> requestParameter = new Dictionary<String, String?>
				{
					{ ParameterMethod, MethodInsertActivationRequest },
					{ ParameterEmail, user.Email },
					{ AffiliateActivationParameter, appInfo.Affiliate },
					{ LanguageCodeActivationParameter, cultureInfo.Name },
					{ AppShortNameActivationParameter, appInfo.AppName },
					{ AppFullNameParameter, appInfo.Title },
				};
			if (!String.IsNullOrWhiteSpace(user.FirstName) && !String.IsNullOrWhiteSpace(user.LastName))
			{
				requestParameter.Add(FirstNameActivationParameter, user.FirstName);
				requestParameter.Add(LastNameActivationParameter, user.LastName);
			}
			if (!String.IsNullOrWhiteSpace(emailTemplateSwitch))
				requestParameter.Add(TemplateParameter, emailTemplateSwitch);

			// ReSharper disable once HeuristicUnreachableCode
			// A semaphore, not a monitor: the request resumes on another thread.
			if (!SendActivationLinkLock.Wait(0))
				return false;

			String result;
			try
			{
                result = await InternetHelper.GetRequest(Api, requestParameter, 15000);

            }
			catch(Exception)
			{
				SendActivationLinkLock.Release();
				throw;
			}
			// ReSharper disable once InvertIf
			// ReSharper disable once HeuristicUnreachableCode
			// ReSharper disable once ConditionIsAlwaysTrueOrFalse
			if (String.IsNullOrWhiteSpace(result) || !result.Contains(ResponseIsvalid))
			{
				SendActivationLinkLock.Release();
				return false;
			}
			PrinoTia.Model.DataTransferObjects.Program? program = GetProgram(appInfo.AppName);
			// ReSharper disable once ConditionIsAlwaysTrueOrFalse
			if (program == null)
			{
				program = new PrinoTia.Model.DataTransferObjects.Program {Name = appInfo.AppName};
				Registration.Programs.Add(program);
			}
			program.LiteRegistration = new LiteRegistration {ActivationLinkSend = DateTime.Now, ActivationLinkSendToEmail = user.Email};
			try
			{
				StoreRegistration();
			}
			finally
			{
				SendActivationLinkLock.Release();
			}
			return true;
		}

		/// <summary>
		/// Checks when last time a activation link was requested
		/// </summary>
		/// <param name="name">Programm name to check</param>
		/// <param name="days">days since request. 30 by default</param>
		/// <returns>True if activation link was send n the last days. 30 days by default</returns>
		public static Boolean WasActivationLinkSendForProgram(String name, Int32 days = 30)
		{
			PrinoTia.Model.DataTransferObjects.Program? program = GetProgram(name);
			if (program == null)
				return false;
			Int32 sinceDays = ActivationLinkWasSendForProgram(program);
			if (sinceDays == -1 || sinceDays > days)
				return false;
			return true;
		}

		/// <summary>
		/// Resets the Activation link date.
		/// </summary>
		/// <param name="name">program that should be reset</param>
		/// <returns>true if the program was resetted, false when no program was found</returns>
		public static Boolean ResetActivationLinkDateForProgram(String name)
		{
			PrinoTia.Model.DataTransferObjects.Program? program = GetProgram(name);
			if (program == null)
				return false;
			if (program.LiteRegistration == null)
				return true;
			program.LiteRegistration.ActivationLinkSend = DateTime.MinValue;
			program.LiteRegistration.ActivationLinkSendToEmail = null;
			StoreRegistration();
			return true;
		}

		/// <summary>
		/// Checks when last time an activation link was requested
		/// </summary>
		/// <param name="name">Programm name to check</param>
		/// <returns>Days since request. -1 when no link was requested</returns>
		public static Int32 ActivationLinkWasSendForProgram(String name) => ActivationLinkWasSendForProgram(GetProgram(name));

		/// <summary>
		/// Checks when last time a activation link was requested
		/// </summary>
		/// <param name="program">Programm name to check</param>
		/// <returns>Days since request. -1 when no link was requested</returns>
		private static Int32 ActivationLinkWasSendForProgram(PrinoTia.Model.DataTransferObjects.Program? program)
		{
			if (program == null || program.LiteRegistration == null || String.IsNullOrWhiteSpace(program.LiteRegistration.ActivationLinkSendToEmail) || program.LiteRegistration.ActivationLinkSend == DateTime.MinValue)
				return -1;
			return (Int32)(DateTime.Now - program.LiteRegistration.ActivationLinkSend).TotalDays;
		}

		/// <summary>
		/// Checks if a program is activated for a given mail
		/// </summary>
		/// <param name="program">Program to check</param>
		/// <param name="email">Email to check</param>
		/// <returns>True if an email is activated</returns>
		public static async Task<Boolean> CheckActivation(String program, String email) => await IsApplicationActivatedForUser(program, email) || HasProgramLiteReg(GetProgram(program));

		/// <summary>
		/// Checks if a program is activated for a given mail
		/// </summary>
		/// <param name="appName">Program to check</param>
		/// <param name="email">Email to check</param>
		/// <returns>True if an email is activated</returns>
		public static async Task<Boolean> IsApplicationActivatedForUser(String appName, String email)
		{
			if (String.IsNullOrWhiteSpace(appName))
				throw new ArgumentException("parameter: appName not valid");
			if (String.IsNullOrWhiteSpace(email))
				throw new ArgumentException("parameter: email not valid");

			Dictionary<String, String?> requestParameter = new Dictionary<String, String?>
				{
				{ ParameterMethod, MethodIsActivated },
				{ AppShortNameActivationParameter, appName },
				{ ParameterEmail, email }
			};
			String? result = await InternetHelper.GetRequest(Api, requestParameter, 15000);
			// ReSharper disable HeuristicUnreachableCode
			// ReSharper disable once ConditionIsAlwaysTrueOrFalseAccordingToNullableAPIContract
			// ReSharper disable once HeuristicUnreachableCode
			// ReSharper disable once ConditionIsAlwaysTrueOrFalse
			return !String.IsNullOrWhiteSpace(result) && result.Contains(ResponseIsvalid);
			// ReSharper restore HeuristicUnreachableCode
		}

		public static void RegisterProgram(String name, String version)
		{
			AddProgramVersion(name, version);
			StoreRegistration();
		}

		public static void LiteRegProgram(String name, String? version)
		{
			PrinoTia.Model.DataTransferObjects.Program program = AddProgramVersion(name, version);
			// ReSharper disable once SimplifyLinqExpressionUseNull
			program.LiteRegistration = program.LiteRegistration ?? new LiteRegistration();
			program.LiteRegistration.Version = version;
			program.LiteRegistration.Activated = true;
			StoreRegistration();
		}

		public static PrinoTia.Model.DataTransferObjects.Program? GetProgram(String name) => Registration.Programs.FirstOrDefault(tmp => tmp.Name == name);

		public static Boolean HasLiteReg(String name) => HasProgramLiteReg(GetProgram(name));

		public static Boolean HasUserAnyLiteReg() => Registration.Programs.Any(HasProgramLiteReg);

		private static Boolean HasProgramLiteReg(PrinoTia.Model.DataTransferObjects.Program? program)
		{
			if (program == null || program.LiteRegistration == null)
				return false;
			return program.LiteRegistration.Activated;
		}

		private static PrinoTia.Model.DataTransferObjects.Program AddProgramVersion(String name, String version)
		{
			PrinoTia.Model.DataTransferObjects.Program? program = GetProgram(name);
			if (program != null)
			{
				if (program.InstallationDates.ContainsKey(version))
					return program;
				program.InstallationDates.Add(version, DateTime.Now);
			}

			else
			{
				program = new PrinoTia.Model.DataTransferObjects.Program {Name = name};
				program.InstallationDates.Add(version, DateTime.Now);
				Registration.Programs.Add(program);
			}

			return program;
		}

		/// <summary>
		/// Checks if an email is valid
		/// </summary>
		/// <param name="email">Email to check</param>
		/// <returns>false when the email is spam, invalid regex, empty or null</returns>
		public static Boolean IsValidEmail(String? email)
		{
			if (String.IsNullOrWhiteSpace(email))
				return false;
			if (email.Length < 7)
				return false;
			if (!InternetHelper.IsEmailValidRegex(email))
				return false;

			if (InternetHelper.IsEmailSpam(email))
				return false;
			return true;
		}

		public static Boolean ValidateProgramByKey(String name, String key)
		{
			if (String.IsNullOrWhiteSpace(name))
				return false;
			if (String.IsNullOrWhiteSpace(key))
				return false;
			Int32 keyNumber = key.Sum(t => GetValueOfChar(t));
			return keyNumber == GetDigitSum(name) || keyNumber == GetDigitSum(Obrotia);
		}

		private static Int32 GetDigitSum(String s) 
		{
			Int32 key = s.Sum(t => t - 'A');
			if (key < 10)
				key = 50;
			return key;
		}

		private static Int32 GetValueOfChar(Char ch) 
		{
			if (ch == 'i' || ch == 'I')
				return 1;
			if (ch >= '1' && ch <= '9' || ch == '0')
				return Int32.Parse(ch.ToString() ?? "");
			if (ch == '-' || ch == ' ' || ch == '_')
				return 0;
			return (ch - 'A') * 4;
		}
}
}
