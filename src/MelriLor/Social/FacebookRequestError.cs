/*
 * Facebook request errors: two HTTP status numbers and two higher codes.
 */
namespace MelriLor.Social {
	
	public enum FacebookRequestError {
		BadRequest = 400,
		Forbidden = 403,
		Unknown = 1000,
		LoginInvalidated = 1001
	}
}
