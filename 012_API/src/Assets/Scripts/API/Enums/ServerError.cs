namespace IxvoNo.API.Enums
{
    public enum ServerError : byte
    {
        ERROR_NONE 					= 0x00,
        ERROR_BAD_DATA 				= 0x01,
        ERROR_DB_ERROR 				= 0x02,
        ERROR_SERVER_ERROR 			= 0x03,
        ERROR_ALREADY_EXISTS 		= 0x04,
        ERROR_NOT_FOUND				= 0x05,
        ERROR_FILE_SAVE_ERROR		= 0x06,
        ERROR_FILE_NOT_FOUND		= 0x07,
        ERROR_MUST_BE_LOGGED		= 0x08,
        ERROR_MUST_NOT_BE_LOGGED	= 0x09,
        ERROR_DB_CONNECTION_ERROR   = 0x0A,
        ERROR_CACHE_ERROR           = 0x0B,
        TEAM_NAME_CAN_NOT_BE_EMPTY	= 0x0C,
        DISPLAY_NAME_CAN_NOT_BE_EMPTY = 0x0D,
        EMAIL_CAN_NOT_BE_EMPTY      = 0x0E,
        INVALID_EMAIL_FORMAT        = 0x0F,
        PASSWORD_CAN_NOT_BE_EMPTY   = 0x10,
        RECORD_NOT_FOUND            = 0x11,
        ERROR_DISCONNECTED			= 0x12,
        ERROR_EMAIL_ALREADY_EXISTS	= 0x13,
        ERROR_SENDING_EMAIL			= 0x14,
        ERROR_OPCODE_NOT_FOUND		= 0x15,
        ERROR_BLOCKED				= 0x16,
        ERROR_REMOVED				= 0x17,
        ERROR_PROXY_CONNECTION		= 0x18,
        ERROR_CLIENT_BLOCKED		= 0x19,
        ERROR_NO_CHANGES_TO_SAVE	= 0x1A,
        ERROR_SERVER_DNS_RESOLVE	= 0x1B,
		EUGDPR_REQUIRED 			= 0x1C,

		SUCCESS = ERROR_NONE,
    };
}
