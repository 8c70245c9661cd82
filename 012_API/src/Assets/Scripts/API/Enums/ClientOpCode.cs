using System;

namespace IxvoNo.API.Enums
{
	public enum ClientOpCode : ushort
	{
		OPCODE_PING 										= 0,
		[Obsolete("", true)]
		UNUSED_OPCODE_INIT 									= 1,			// no server code, hard assigned client state
		OPCODE_REGISTER_NEW_USER 							= 2,
		OPCODE_LOGIN 										= 3,
		OPCODE_LOGOUT 										= 4,
		OPCODE_RESET_PASSWORD 								= 5,
		[Obsolete("", true)]
		UNUSED_OPCODE_ADD_TEAM 								= 6,			// obsolete, replaced by opcode 94
		[Obsolete("", true)]
		UNUSED_OPCODE_SAVE_TEAM 							= 7,			// obsolete, replaced by opcode 95
		OPCODE_DELETE_TEAM 									= 8,
		OPCODE_GET_ALL_TEAMS 								= 9,
		OPCODE_ADD_CLIENT_TO_TEAM 							= 10,
		OPCODE_POST_IMAGE_BYTES 							= 11,
		OPCODE_GET_IMAGE_BYTES 								= 12,
		OPCODE_POST_DOCUMENT_BYTES 							= 13,
		[Obsolete("", true)]
		UNUSED_OPCODE_GET_MEASUREMENT_UNIT 					= 14,			// obsolete, now opcode 15 returns it
		OPCODE_GET_USER_INFO 								= 15,
		[Obsolete("", true)]
		UNUSED_OPCODE_GET_TEAM_BY_ID                        = 16,			// obsolete, replaced by opcode 96
		[Obsolete("", true)]
		UNUSED_OPCODE_GET_DOCUMENT 							= 17,			// obsolete, replaced by opcodes 18, 88
		OPCODE_GET_DOCUMENT_REVISION 						= 18,
		[Obsolete("", true)]
		UNUSED_OPCODE_GET_CLIENT 							= 19,			// obsolete, replaced by opcode 98
		[Obsolete("", true)]
		UNUSED_OPCODE_GET_MEASUREMENT_UNITS 				= 20,			// obsolete, now opcode 15 returns it
		OPCODE_SAVE_USER 									= 21,
		OPCODE_SAVE_USER_LANGUAGE 							= 22,
		OPCODE_REGISTER_NEW_CLIENT 							= 23,
		OPCODE_DELETE_DOCUMENT 								= 24,
		OPCODE_CREATE_NEW_DOCUMENT 							= 25,
		[Obsolete("", true)]
		UNUSED_OPCODE_SEND_SCREENSHOT 						= 26,			// obsolete, replaced by opcode 92
		OPCODE_SEND_SYSTEM_LOG 								= 27,
		OPCODE_GET_MESSAGES_LIST 							= 28,
		OPCODE_GET_MESSAGE 									= 29,
		OPCODE_SEND_MESSAGE 								= 30,
		OPCODE_DELETE_MESSAGE 								= 31,
		OPCODE_GET_FILE 									= 32,
		OPCODE_GET_CATEGORIES_GLOBAL 						= 33,
		OPCODE_ADD_CATEGORY_GLOBAL 							= 34,
		OPCODE_GET_CATEGORIES_TEAM 							= 35,
		OPCODE_ADD_CATEGORY_TEAM 							= 36,
		OPCODE_EDIT_CATEGORY 								= 37,
		OPCODE_DELETE_CATEGORY 								= 38,
		OPCODE_GET_PRODUCTS 								= 39,		// for loading product library from server
		OPCODE_ADD_PRODUCT 									= 40,		// for new/loaded products
		OPCODE_EDIT_PRODUCT 								= 41,		// for loaded products
		OPCODE_DELETE_PRODUCT 								= 42,
		OPCODE_GET_ALL_SETTINGS 							= 43,
		OPCODE_SET_SETTING 									= 44,
		OPCODE_DELETE_SETTING 								= 45,
		OPCODE_ADMIN_GET_USERS 								= 46,
		OPCODE_ADMIN_GET_USER 								= 47,
		OPCODE_ADMIN_EDIT_USER 								= 48,
		OPCODE_ADMIN_ADD_USER 								= 49,
		OPCODE_ADMIN_LOCK_USER 								= 50,
		OPCODE_ADMIN_DELETE_USER 							= 51,
		OPCODE_ADMIN_REMOVE_USER_FROM_TEAM 					= 52,
		OPCODE_ADMIN_SET_USER_PASSWORD 						= 53,
		OPCODE_ADMIN_SET_USER_TEAM 							= 54,
		OPCODE_ADMIN_SET_USER_LOGO 							= 55,
		OPCODE_ADMIN_SET_USER_ACCESS_LEVEL 					= 56,
		OPCODE_ADMIN_SET_CLIENT_TEAM 						= 57,
		OPCODE_ADMIN_SPY_LOGIN 								= 58,
		OPCODE_GET_LANGUAGE_PACKS 							= 59,
		OPCODE_GET_TRANSLATIONS 							= 60,
		OPCODE_SET_TRANSLATION 								= 61,
		OPCODE_DELETE_TRANSLATION 							= 62,
		OPCODE_GET_ALL_SHARED_SETTINGS 						= 63,
		OPCODE_SET_SHARED_SETTING 							= 64,
		OPCODE_DELETE_SHARED_SETTING 						= 65,
		[Obsolete("", true)]
		UNUSED_OPCODE_SEND_SUMMARY_REPORT 					= 66,				// obsolete, use opcode 93
		[Obsolete("", true)]
		UNUSED_OPCODE_GET_PRODUCTS_REPORT_INFO 				= 67,				// obsolete, see 85
		[Obsolete("", true)]
		UNUSED_OPCODE_SET_PRODUCTS_REPORT_INFO 				= 68,				// obsolete, see 84
		OPCODE_ADD_DOC_SHARE_KEY 							= 69,
		OPCODE_REMOVE_DOC_SHARE_KEY 						= 70,
		OPCODE_GET_DOCUMENT_REVISION_BY_SHARE_KEY 			= 71,
		OPCODE_GET_USER_META_DATA_ALL 						= 72,
		OPCODE_GET_USER_META_DATA 							= 73,
		OPCODE_SET_USER_META_DATA 							= 74,
		OPCODE_DELETE_USER_META_DATA 						= 75,
		OPCODE_GET_TEAM_META_DATA_ALL 						= 76,
		OPCODE_GET_TEAM_META_DATA 							= 77,
		OPCODE_SET_TEAM_META_DATA 							= 78,
		OPCODE_DELETE_TEAM_META_DATA 						= 79,
		OPCODE_PDF_PINGER 									= 80,
		[Obsolete("", true)]
		UNUSED_OPCODE_SEND_SUMMARY_REPORT_NEW 				= 81,				// obsolete, use opcode 86
		OPCODE_RELOGIN 										= 82,				// reauthorization, to stay logged in on mobile devices
		OPCODE_ADMIN_SPY_RELOGIN 							= 83,
		[Obsolete("", true)]
		UNUSED_OPCODE_SET_PRODUCTS_REPORT_INFO_2 			= 84,
		[Obsolete("", true)]
		UNUSED_OPCODE_GET_PRODUCTS_REPORT_INFO_2 			= 85,
		[Obsolete("", true)]
		UNUSED_OPCODE_SEND_SUMMARY_REPORT_2 			    = 86,				// obsolete, see 99
		OPCODE_INIT_2 										= 87,
		OPCODE_GET_DOCUMENT_2 								= 88,				// for loading the doc data
		OPCODE_EXTERNAL_RENDERER_LOGIN 						= 89,
		OPCODE_EXTERNAL_RENDERER_JOB_REQUEST 				= 90,
		OPCODE_EXTERNAL_RENDERER_JOB_RESPONSE 				= 91,
		OPCODE_SEND_SCREENSHOT_SR 		                    = 92,
		[Obsolete("", true)]
		UNUSED_OPCODE_SEND_SUMMARY_REPORT_SR 				= 93,
		OPCODE_ADD_TEAM_SR 									= 94,
		OPCODE_SAVE_TEAM_SR 								= 95,
		OPCODE_GET_TEAM_BY_ID_SR 							= 96,
		OPCODE_PING_SR 										= 97,
		OPCODE_GET_CLIENT_2 								= 98, 				
		OPCODE_SEND_SUMMARY_REPORT_SR_2						=99,				// summary reports, files with no names 
		OPCODE_GET_MY_DOCUMENTS								=100,
		OPCODE_RESET_PASSWORD_CONFIRM						=101,
		OPCODE_MAX,																// all opcodes must be below this value
	};
}
