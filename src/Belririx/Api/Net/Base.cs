/*
 * Holds the error flag, error code and message that response records inherit; subclasses store
 * their own record in baseJson so that these getters read it.
 */
using LitJson;
using Util;

namespace Belririx.Api.Net {
	public class BaseResponseJson {
		
		public bool is_error;
		public string error_code;
		public string message;
		
		public BaseResponseJson() {}
	}
	
	public class BaseResponse {
		protected BaseResponseJson baseJson;
		
		public BaseResponse(){}
		
		public bool IsError {
			get { return baseJson.is_error; }
		}
		public string ErrorCode {
			get { return baseJson.error_code; }
		}
		public string Message {
			get { return baseJson.message; }
		}
	}
}
