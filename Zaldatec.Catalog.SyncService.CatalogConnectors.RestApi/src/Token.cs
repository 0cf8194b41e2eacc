/*
 * Holds an access or refresh token string and tells whether it is still usable by reading the exp
 * claim of its JWT payload. Value can be replaced, while Type stays fixed.
 */
namespace Zaldatec.Catalog.SyncService.CatalogConnectors.RestApi 
{
	using System;
	using System.Text;
	using Newtonsoft.Json.Linq;

	internal class Token
	{
		#region Constructors

		public Token(string value, TokenTypes type)
		{
			this.Value = value;
			this.Type = type;
		}

		#endregion

		#region Properties

		public string Value { get; set; }

		public TokenTypes Type { get; }

		/// <summary>
		/// True when the token is not a JWT or its "exp" claim is reached.
		/// </summary>
		public bool IsExpired
		{
			get
			{
				// Quotes are stripped first, so a token stored as a JSON string literal still
				// splits into header, payload and signature.
				var parts = this.Value.Replace("\"", "").Split('.');
				if (parts.Length != 3)
				{
					return true;
				}

				// Maps base64url back to base64 and pads to a multiple of four; a payload of
				// length 10 gets two '=', and one of length 12 gets none.
				var payload = parts[1].Replace('-', '+').Replace('_', '/');
				payload = payload.PadRight(payload.Length + (4 - payload.Length % 4) % 4, '=');
				var expires = JObject.Parse(Encoding.UTF8.GetString(Convert.FromBase64String(payload)))["exp"];
				// A payload without exp counts as expired; the comparison uses the current UTC
				// time with no leeway.
				return expires == null || DateTimeOffset.FromUnixTimeSeconds(expires.Value<long>()) <= DateTimeOffset.UtcNow;
			}
		}

		#endregion
	}
}
