/*
 * Outcomes a login attempt reports, chosen from the server's response code.
 */
namespace PrinoTia.Model
{
	public enum LoginResult
	{
		/// <summary>
		/// Returned when the login response is empty.
		/// </summary>
		Later,
		Success,
		LoginWrong,
		ContactSupport,
		TooMany,
		UnhandledError
	}
}
