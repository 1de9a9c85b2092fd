/*
 * Builds request authentication strings. app_token and app_secret pick the stage or release
 * credentials based on a config flag. appAuthToken joins the token and the signature method into a
 * key string. createAuthKey signs such a string with a secret using HMAC-SHA256 and returns the
 * hex digest in Base64.
 */
using System;
using System.Security.Cryptography;
using System.Text;
using Garberex.Const;
using UnityEngine;

namespace Garberex.Connection {
	/***************************************************************/
	

	public static class AuthUtility {

		static string app_token_develop 	= "YOUR_DEVELOP_APP_TOKEN";
		static string app_secret_develop	= "YOUR_DEVELOP_APP_SECRET";

		static string app_token_stage 		= "YOUR_STAGE_APP_TOKEN";
		static string app_secret_stage		= "YOUR_STAGE_APP_SECRET";

		static string app_token_release		= "YOUR_RELEASE_APP_TOKEN";
		static string app_secret_release	= "YOUR_RELEASE_APP_SECRET";


		// property
		public   static		string		app_token {
			get {
				// Stage values are returned only when isForceToStageEnabled is set; otherwise the
				// release values are. app_secret follows the same rule.
				if (ConstConfig.isForceToStageEnabled) {
					return app_token_stage;
				} else {
					return app_token_release;
				}
			}
		}

		public   static		string		app_secret {
			get {
				if (ConstConfig.isForceToStageEnabled) {
					return app_secret_stage;
				} else {
					return app_secret_release;
				}
			}
		}

		public static 		string		signature_method = "HMAC-SHA256";


		public static string appAuthToken () {
			// The values are joined without URL escaping; createAuthKey escapes the whole string
			// later.
			var signature_string = "app_token="+app_token+"&signature_method="+signature_method;

			return signature_string;
		}
		

		// Get a hash key using HMAC-SHA256
		public static string sha256 (string planeStr, string key) {
			UTF8Encoding encoding = new System.Text.UTF8Encoding();
			byte[] data = encoding.GetBytes(planeStr);
			byte[] keyByte = encoding.GetBytes(key);
			
			HMACSHA256 sha256 = new HMACSHA256(keyByte);
			byte[] hashData = sha256.ComputeHash(data);
			
			//byte型配列を16進数に変換
			string result = string.Empty;
			foreach (byte b in hashData) {
				// x2 writes each byte as two lowercase hex digits, so a 32-byte HMAC becomes a
				// 64-character string.
				result += string.Format("{0,0:x2}", b);
			}
			return result;
		}
		
		// Base64 Encode
		public static string base64_encode (string str) {
			byte[] StrByte = Encoding.UTF8.GetBytes(str);
			string Str     = Convert.ToBase64String(StrByte);

			return Str;
		}
		
		// Auth Key
		public static string createAuthKey (string keystring, string secret) {
			//シグネチャー作っていきまーす
			var signing_secret		= secret;
			// Uri.EscapeDataString percent-encodes reserved characters, so = and & become %3D and
			// %26 before signing.
			string encodedString 	= Uri.EscapeDataString(keystring);
			//sha256でシグネチャーを作ります
			//keyをencodeしてsecretと一緒にsha256でハッシュ化。
			var sha_256_string 		= sha256(encodedString, signing_secret);

			//sha256でhash化したものをbase64変換
			var sha_256_base64_string = base64_encode(sha_256_string);


			// The Base64 input is the hex text, not the raw hash: 64 ASCII bytes encode to 88
			// characters ending in ==.
			return sha_256_base64_string;

		}

	}

	
	/***************************************************************/
}
