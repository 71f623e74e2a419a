/*
 * Holds the fixed lookup tables and named codes that the CSecurity security logic uses. A static
 * constructor fills three two-column string tables once: module keys with display names, right
 * keys with display texts, and right keys with access-flag names. The rows of the two right tables
 * line up with the SecurityAccess values, so casting a right to int picks the matching row in
 * both. The module rows follow SecurityObjectType shifted down by one. The enums and constants
 * give named integers for log operations, document states, inheritance, resource types, object
 * kinds and access outcomes.
 */
namespace WrenchBizLogic {
	public partial class CSecurity {
		public static partial class CSecurityMsg {

			/// <summary>
			/// The runtime runs this once per application domain, before the first access to any
			/// static member of CSecurityMsg. If any assignment here threw, for example an index
			/// past an array's declared size, the type would fail with a
			/// TypeInitializationException and every later use of it would fail the same way.
			/// </summary>
			static CSecurityMsg() {
				// Nineteen rows, 0 to 18, each holding a key and a display name. Row i belongs to
				// SecurityObjectType value i + 1; for example Documents is 15 and sits in row 14.
				// A new module needs this size raised along with the enum, or its assignment
				// throws IndexOutOfRangeException.
				SecurityModuleRightsMsg = new string[19, 2];
				// Column 0 holds the key, spelled as the SecurityObjectType member name. Column 1
				// holds the text shown for it, which can differ from the key, as with
				// ChangeRequest shown as CR.
				SecurityModuleRightsMsg[0, 0] = "Project";
				SecurityModuleRightsMsg[0, 1] = "Project/Enquiry Management";
				SecurityModuleRightsMsg[1, 0] = "WorkBreakdownStructure";
				SecurityModuleRightsMsg[1, 1] = "Work Break Down Structure";
				SecurityModuleRightsMsg[2, 0] = "Transmittal";
				SecurityModuleRightsMsg[2, 1] = "Document Transmittal";
				SecurityModuleRightsMsg[3, 0] = "MOM";
				SecurityModuleRightsMsg[3, 1] = "MOM";
				SecurityModuleRightsMsg[4, 0] = "ChangeRequest";
				SecurityModuleRightsMsg[4, 1] = "CR";
				SecurityModuleRightsMsg[5, 0] = "ChangeNote";
				SecurityModuleRightsMsg[5, 1] = "CN";
				SecurityModuleRightsMsg[6, 0] = "Workflow";
				SecurityModuleRightsMsg[6, 1] = "WorkFlow";
				SecurityModuleRightsMsg[7, 0] = "TimeSheet";
				SecurityModuleRightsMsg[7, 1] = "TimeSheet";
				SecurityModuleRightsMsg[8, 0] = "Reports";
				SecurityModuleRightsMsg[8, 1] = "Report";
				SecurityModuleRightsMsg[9, 0] = "Masters";
				SecurityModuleRightsMsg[9, 1] = "Masters";
				// The key stays Ideation, matching SecurityObjectType.Ideation = 11, while the
				// text shown for the module is Post.
				SecurityModuleRightsMsg[10, 0] = "Ideation";
				SecurityModuleRightsMsg[10, 1] = "Post";		       
                SecurityModuleRightsMsg[11, 0] = "CertificationBreakdownStructure";
				SecurityModuleRightsMsg[11, 1] = "Certification Breakdown Structure";
				SecurityModuleRightsMsg[12, 0] = "DashBoard";
				SecurityModuleRightsMsg[12, 1] = "Dash Board";
				SecurityModuleRightsMsg[13, 0] = "ProductStructure";
				SecurityModuleRightsMsg[13, 1] = "Product Structure";
                SecurityModuleRightsMsg[14, 0] = "Documents";
				SecurityModuleRightsMsg[14, 1] = "Document";
                SecurityModuleRightsMsg[15, 0] = "Task";
                SecurityModuleRightsMsg[15, 1] = "Task";
                SecurityModuleRightsMsg[16, 0] = "Part";
                SecurityModuleRightsMsg[16, 1] = "Part";
                SecurityModuleRightsMsg[17, 0] = "FactoryOrder";
                SecurityModuleRightsMsg[17, 1] = "Factory Order";
                // Last row, index 18: StatutoryBodyGroup is SecurityObjectType 19, the highest
                // value that table defines.
                SecurityModuleRightsMsg[18, 0] = "StatutoryBodyGroup";
                SecurityModuleRightsMsg[18, 1] = "Statutory Body Group";

				// Sixty-four rows, 0 to 63, one per SecurityAccess value other than None;
				// (int)SecurityAccess.Approve is 15 and selects row 15 here. A new right needs
				// this size and SecurityObjectColumns raised together, with both arrays filled at
				// the same new index.
				SecurityObjectRightsMsg = new string[64, 2];
				// Column 0 is the key, column 1 the text shown for the right. Create shows as add
				// and Edit as edit, in lower case unlike the other rows.
				SecurityObjectRightsMsg[0, 0] = "Create";
				SecurityObjectRightsMsg[0, 1] = "add";
				SecurityObjectRightsMsg[1, 0] = "Edit";
				SecurityObjectRightsMsg[1, 1] = "edit";
				SecurityObjectRightsMsg[2, 0] = "EditWorkinProgress";
				SecurityObjectRightsMsg[2, 1] = "Edit Work in Progress";
				SecurityObjectRightsMsg[3, 0] = "EditTransmittalReleased";
				SecurityObjectRightsMsg[3, 1] = "Edit Transmittal Released";
				SecurityObjectRightsMsg[4, 0] = "EditWorkflowCompleted";
				SecurityObjectRightsMsg[4, 1] = "Edit Workflow Completed";
				SecurityObjectRightsMsg[5, 0] = "CancelOthersCheckout";
				SecurityObjectRightsMsg[5, 1] = "Cancel Others Checkout";
				SecurityObjectRightsMsg[6, 0] = "Copy";
				SecurityObjectRightsMsg[6, 1] = "Copy";
				SecurityObjectRightsMsg[7, 0] = "Delete";
				SecurityObjectRightsMsg[7, 1] = "Delete";
				SecurityObjectRightsMsg[8, 0] = "ViewWorkinProgress ";
				SecurityObjectRightsMsg[8, 1] = "View Work in Progress";
				SecurityObjectRightsMsg[9, 0] = "ViewTransmittalReleased";
				SecurityObjectRightsMsg[9, 1] = "View Transmittal Released";
				SecurityObjectRightsMsg[10, 0] = "ViewWorkflowCompleted";
				SecurityObjectRightsMsg[10, 1] = "View Workflow Completed";
				SecurityObjectRightsMsg[11, 0] = "ViewSpecter";
				SecurityObjectRightsMsg[11, 1] = "View Specter";
				SecurityObjectRightsMsg[12, 0] = "ViewOldRevisions";
				SecurityObjectRightsMsg[12, 1] = "View Old Revisions";
				SecurityObjectRightsMsg[13, 0] = "Release";
				SecurityObjectRightsMsg[13, 1] = "Release";
				SecurityObjectRightsMsg[14, 0] = "RaiseChagneRequest";
				SecurityObjectRightsMsg[14, 1] = "Raise Change Request";
				SecurityObjectRightsMsg[15, 0] = "Approve";
				SecurityObjectRightsMsg[15, 1] = "Approve";
				SecurityObjectRightsMsg[16, 0] = "ApproveChagneRequest";
				SecurityObjectRightsMsg[16, 1] = "Approve Change Request";
				SecurityObjectRightsMsg[17, 0] = "BypassWorkflow";
				SecurityObjectRightsMsg[17, 1] = "Bypass Workflow";
				SecurityObjectRightsMsg[18, 0] = "BypassWorkflowFromAnyStage";
				SecurityObjectRightsMsg[18, 1] = "Bypass Workflow From Any Stage";
				SecurityObjectRightsMsg[19, 0] = "SendScanRequest";
				SecurityObjectRightsMsg[19, 1] = "Send Scan Request";
				SecurityObjectRightsMsg[20, 0] = "ApproveScanRequest";
				SecurityObjectRightsMsg[20, 1] = "Approve Scan Request";
				SecurityObjectRightsMsg[21, 0] = "SendPrintRequest";
				SecurityObjectRightsMsg[21, 1] = "Send Print Request";			
				SecurityObjectRightsMsg[22, 0] = "ApprovePrintRequest";
				SecurityObjectRightsMsg[22, 1] = "Approve Print Request";
				SecurityObjectRightsMsg[23, 0] = "HandlePrintRequest";
				SecurityObjectRightsMsg[23, 1] = "Handle Print Request";
				SecurityObjectRightsMsg[24, 0] = "HandleScanRequest";
				SecurityObjectRightsMsg[24, 1] = "Handle Scan Request";
				SecurityObjectRightsMsg[25, 0] = "AddAttachment";
				SecurityObjectRightsMsg[25, 1] = "Add Attachments/Comments/Markups";
				SecurityObjectRightsMsg[26, 0] = "UpdateApprovalStatusCode";
				SecurityObjectRightsMsg[26, 1] = "Update Approval Status Code";
				// ReassignResource here and Assign_Reassign_Resourse in row 52 share the text
				// Manage Workflow, so a list built from column 1 shows that text twice.
				SecurityObjectRightsMsg[27, 0] = "ReassignResource";
				SecurityObjectRightsMsg[27, 1] = "Manage Workflow";
				SecurityObjectRightsMsg[28, 0] = "ConvertToPDF";
				SecurityObjectRightsMsg[28, 1] = "Convert To PDF";
				SecurityObjectRightsMsg[29, 0] = "Obsolete";
				SecurityObjectRightsMsg[29, 1] = "Obsolete";
				SecurityObjectRightsMsg[30, 0] = "Revoke";
				SecurityObjectRightsMsg[30, 1] = "Revoke";
				SecurityObjectRightsMsg[31, 0] = "Print";
				SecurityObjectRightsMsg[31, 1] = "Print";
				SecurityObjectRightsMsg[32, 0] = "Reject";
				SecurityObjectRightsMsg[32, 1] = "Reject";
				SecurityObjectRightsMsg[33, 0] = "Revise";
				SecurityObjectRightsMsg[33, 1] = "Revise";
				SecurityObjectRightsMsg[34, 0] = "CreateBOM";
				SecurityObjectRightsMsg[34, 1] = "Create BOM";
				SecurityObjectRightsMsg[35, 0] = "EditBOM";
				SecurityObjectRightsMsg[35, 1] = "Edit BOM";
				SecurityObjectRightsMsg[36, 0] = "ViewBOM";
				SecurityObjectRightsMsg[36, 1] = "View BOM";
				SecurityObjectRightsMsg[37, 0] = "CompleteBOM";
				SecurityObjectRightsMsg[37, 1] = "Complete BOM";
				SecurityObjectRightsMsg[38, 0] = "ReleaseBOM";
				SecurityObjectRightsMsg[38, 1] = "Release BOM";
				SecurityObjectRightsMsg[39, 0] = "RemoveBOM";
				SecurityObjectRightsMsg[39, 1] = "Remove BOM";
				SecurityObjectRightsMsg[40, 0] = "ReviseBOM";
				SecurityObjectRightsMsg[40, 1] = "Revise BOM";
				SecurityObjectRightsMsg[41, 0] = "FastTrackOnBOM";
				SecurityObjectRightsMsg[41, 1] = "FastTrack On BOM";
				SecurityObjectRightsMsg[42, 0] = "ApproveCRRequestOfBOM";
				SecurityObjectRightsMsg[42, 1] = "Accept/Reject Change Request Of BOM";
				SecurityObjectRightsMsg[43, 0] = "ApproveCNRequestOfBOM";
				SecurityObjectRightsMsg[43, 1] = "Accept/Reject Change Note Request Of BOM";
				SecurityObjectRightsMsg[44, 0] = "FastTrackOnPart";
				SecurityObjectRightsMsg[44, 1] = "Fast Track Revision On Part";
				SecurityObjectRightsMsg[45, 0] = "ApproveCRRequestOfPart";
				SecurityObjectRightsMsg[45, 1] = "Accept/Reject Change Request Of Part";
				SecurityObjectRightsMsg[46, 0] = "ApproveCNRequestOfPart";
				SecurityObjectRightsMsg[46, 1] = "Accept/Reject Change Note Request Of Part";
				// View, at row 47, is a separate right from ViewWorkinProgress,
				// ViewTransmittalReleased and ViewWorkflowCompleted in rows 8 to 10; each has its
				// own row and flag.
				SecurityObjectRightsMsg[47, 0] = "View";
				SecurityObjectRightsMsg[47, 1] = "View";
				SecurityObjectRightsMsg[48, 0] = "Complete";
				SecurityObjectRightsMsg[48, 1] = "Complete";
				SecurityObjectRightsMsg[49, 0] = "Fast_Track";
				SecurityObjectRightsMsg[49, 1] = "Fast Track Revision";
				SecurityObjectRightsMsg[50, 0] = "Approve_Reject_Request";
				SecurityObjectRightsMsg[50, 1] = "Accept/Reject Change Request";
				SecurityObjectRightsMsg[51, 0] = "Approve_Reject_CN_Request";
				SecurityObjectRightsMsg[51, 1] = "Accept/Reject Change Note Request";
				SecurityObjectRightsMsg[52, 0] = "Assign_Reassign_Resourse";
				SecurityObjectRightsMsg[52, 1] = "Manage Workflow";
				SecurityObjectRightsMsg[53, 0] = "Ideation_Moderator";
				SecurityObjectRightsMsg[53, 1] = "Ideation Moderator";
				SecurityObjectRightsMsg[54, 0] = "Regret";
				SecurityObjectRightsMsg[54, 1] = "Regret";
				SecurityObjectRightsMsg[55, 0] = "AddSquadCheckComments ";
				SecurityObjectRightsMsg[55, 1] = "Add squad check";
				SecurityObjectRightsMsg[56, 0] = "AddComments";
				SecurityObjectRightsMsg[56, 1] = " Add attachments/comments/markups";
				SecurityObjectRightsMsg[57, 0] = "AddSpecter";
				SecurityObjectRightsMsg[57, 1] = "Add specter";
				SecurityObjectRightsMsg[58, 0] = "AddMarkup";
				SecurityObjectRightsMsg[58, 1] = "Add MarkUp";
				SecurityObjectRightsMsg[59, 0] = "CheckOut";
				SecurityObjectRightsMsg[59, 1] = "CheckOut/Checkin/Replace";
				SecurityObjectRightsMsg[60, 0] = "EditObsoletedocuments";
				SecurityObjectRightsMsg[60, 1] = "Edit Obsolete";
				SecurityObjectRightsMsg[61, 0] = "ViewObsoletedocuments";
				SecurityObjectRightsMsg[61, 1] = "View Obsolete";
				SecurityObjectRightsMsg[62, 0] = "Release_Close";
				SecurityObjectRightsMsg[62, 1] = "Release/Close";
				
				  // Row 63 is the last index the 64-row array accepts, which matches
				  // SecurityAccess.Managetaskcode = 63.
				  SecurityObjectRightsMsg[63, 0] = "Managetaskcode";
                SecurityObjectRightsMsg[63, 1] = "Manage Activity";

				// Same 64 rows in the same order as SecurityObjectRightsMsg, pairing each right
				// with an upper-case access-flag name. Some rights share a flag: rows 27 and 52
				// both give CAN_REASSIGN_RESOURCES, rows 4 and 60 CAN_EDIT_WORKFLOW_COMPLETED,
				// rows 10 and 61 CAN_VIEW_WORKFLOW_COMPLETED, and rows 15 and 62 CAN_APPROVE. A
				// search by flag name that starts at row 0 therefore stops at the lower row of
				// each pair.
				SecurityObjectColumns = new string[64, 2];
				// Column 0 repeats the right key from SecurityObjectRightsMsg; column 1 is the
				// flag name paired with it.
				SecurityObjectColumns[0, 0] = "Create";
				SecurityObjectColumns[0, 1] = "CAN_ADD";
				SecurityObjectColumns[1, 0] = "Edit";
				SecurityObjectColumns[1, 1] = "CAN_EDIT";
				SecurityObjectColumns[2, 0] = "EditWorkinProgress";
				SecurityObjectColumns[2, 1] = "CAN_EDIT_WORK_IN_PROGRESS";
				SecurityObjectColumns[3, 0] = "EditTransmittalReleased";
				SecurityObjectColumns[3, 1] = "CAN_EDIT_TRANSMITTAL_RELEASED";
				SecurityObjectColumns[4, 0] = "EditWorkflowCompleted";
				SecurityObjectColumns[4, 1] = "CAN_EDIT_WORKFLOW_COMPLETED";
				SecurityObjectColumns[5, 0] = "CancelOthersCheckout";
				SecurityObjectColumns[5, 1] = "CAN_CANCEL_OTHERS_CHECKOUT";
				SecurityObjectColumns[6, 0] = "Copy";
				SecurityObjectColumns[6, 1] = "CAN_COPY";
				SecurityObjectColumns[7, 0] = "Delete";
				SecurityObjectColumns[7, 1] = "CAN_DELETE";
				SecurityObjectColumns[8, 0] = "ViewWorkinProgress ";
				SecurityObjectColumns[8, 1] = "CAN_VIEW_WORK_IN_PROGRESS";
				SecurityObjectColumns[9, 0] = "ViewTransmittalReleased";
				SecurityObjectColumns[9, 1] = "CAN_VIEW_TRANSMITTAL_RELEASED";
				SecurityObjectColumns[10, 0] = "ViewWorkflowCompleted";
				SecurityObjectColumns[10, 1] = "CAN_VIEW_WORKFLOW_COMPLETED";
				SecurityObjectColumns[11, 0] = "ViewSpecter";
				SecurityObjectColumns[11, 1] = "CAN_VIEW_SPECTOR";
				SecurityObjectColumns[12, 0] = "ViewOldRevisions";
				SecurityObjectColumns[12, 1] = "CAN_VIEW_OLD_REVISIONS";
				SecurityObjectColumns[13, 0] = "Release";
				SecurityObjectColumns[13, 1] = "CAN_RELEASE";
				SecurityObjectColumns[14, 0] = "RaiseChagneRequest";
				SecurityObjectColumns[14, 1] = "CAN_RAISE_CHANGE";
				SecurityObjectColumns[15, 0] = "Approve";
				SecurityObjectColumns[15, 1] = "CAN_APPROVE";
				SecurityObjectColumns[16, 0] = "ApproveChagneRequest";
				SecurityObjectColumns[16, 1] = "CAN_APPROVE_CHANGE";
				SecurityObjectColumns[17, 0] = "BypassWorkflow";
				SecurityObjectColumns[17, 1] = "CAN_BYPASS";
				SecurityObjectColumns[18, 0] = "BypassWorkflowFromAnyStage";
				SecurityObjectColumns[18, 1] = "CAN_BYPASS_ANY_STAGE";
				SecurityObjectColumns[19, 0] = "SendScanRequest";
				SecurityObjectColumns[19, 1] = "CAN_SEND_SCAN_REQUEST";
				SecurityObjectColumns[20, 0] = "ApproveScanRequest";
				SecurityObjectColumns[20, 1] = "CAN_APPROVE_SCAN_REQUEST";
				SecurityObjectColumns[21, 0] = "SendPrintRequest";
				SecurityObjectColumns[21, 1] = "CAN_SEND_PRINT_REQUEST";
				SecurityObjectColumns[22, 0] = "ApprovePrintRequest";
				SecurityObjectColumns[22, 1] = "CAN_APPROVE_PRINT_REQUEST";
				SecurityObjectColumns[23, 0] = "HandlePrintRequest";
				SecurityObjectColumns[23, 1] = "CAN_HANDLE_PR";
				SecurityObjectColumns[24, 0] = "HandleScanRequest";
				SecurityObjectColumns[24, 1] = "CAN_HANDLE_SR";
				SecurityObjectColumns[25, 0] = "AddAttachment";
				SecurityObjectColumns[25, 1] = "CAN_ADD_ATTACHMENTS";
				SecurityObjectColumns[26, 0] = "UpdateApprovalStatusCode";
				SecurityObjectColumns[26, 1] = "CAN_UPDATE_APP_STAT_CODE";
				SecurityObjectColumns[27, 0] = "ReassignResource";
				SecurityObjectColumns[27, 1] = "CAN_REASSIGN_RESOURCES";
				SecurityObjectColumns[28, 0] = "ConvertToPDF";
				SecurityObjectColumns[28, 1] = "CAN_CONVERTTO_PDF";
				SecurityObjectColumns[29, 0] = "Obsolete";
				SecurityObjectColumns[29, 1] = "CAN_OBSOLETE";
				SecurityObjectColumns[30, 0] = "Revoke";
				SecurityObjectColumns[30, 1] = "CAN_REVOKE";
				SecurityObjectColumns[31, 0] = "Print";
				SecurityObjectColumns[31, 1] = "CAN_PRINT";
				SecurityObjectColumns[32, 0] = "Reject";
				SecurityObjectColumns[32, 1] = "CAN_REJECT";
				SecurityObjectColumns[33, 0] = "Revise";
				SecurityObjectColumns[33, 1] = "CAN_REVISE";
				SecurityObjectColumns[34, 0] = "CreateBOM";
				SecurityObjectColumns[34, 1] = "CAN_ADD_BOM";
				SecurityObjectColumns[35, 0] = "EditBOM";
				SecurityObjectColumns[35, 1] = "CAN_EDIT_BOM";
				SecurityObjectColumns[36, 0] = "ViewBOM";
				SecurityObjectColumns[36, 1] = "CAN_VIEW_BOM";
				SecurityObjectColumns[37, 0] = "CompleteBOM";
				SecurityObjectColumns[37, 1] = "CAN_COMPLETE_BOM";
				SecurityObjectColumns[38, 0] = "ReleaseBOM";
				SecurityObjectColumns[38, 1] = "CAN_RELEASE_BOM";
				SecurityObjectColumns[39, 0] = "RemoveBOM";
				SecurityObjectColumns[39, 1] = "CAN_REMOVE_BOM";			
				SecurityObjectColumns[40, 0] = "ReviseBOM";
				SecurityObjectColumns[40, 1] = "CAN_REVISE_BOM";
				SecurityObjectColumns[41, 0] = "FastTrackOnBOM";
				SecurityObjectColumns[41, 1] = "CAN_FAST_TRACK_REVISE_BOM";
				SecurityObjectColumns[42, 0] = "ApproveCRRequestOfBOM";
				SecurityObjectColumns[42, 1] = "CAN_APP_REJ_CR_REQUEST_BOM";
				SecurityObjectColumns[43, 0] = "ApproveCNRequestOfBOM";
				SecurityObjectColumns[43, 1] = "CAN_APP_REJ_CN_REQUEST_BOM";
				SecurityObjectColumns[44, 0] = "FastTrackOnPart";
				SecurityObjectColumns[44, 1] = "CAN_FAST_TRACK_REVISE_PART";
				SecurityObjectColumns[45, 0] = "ApproveCRRequestOfPart";
				SecurityObjectColumns[45, 1] = "CAN_APP_REJ_CR_REQUEST_PART";
				SecurityObjectColumns[46, 0] = "ApproveCNRequestOfPart";
				SecurityObjectColumns[46, 1] = "CAN_APP_REJ_CN_REQUEST_PART";
				SecurityObjectColumns[47, 0] = "View";
				SecurityObjectColumns[47, 1] = "CAN_VIEW";
				SecurityObjectColumns[48, 0] = "Complete";
				SecurityObjectColumns[48, 1] = "CAN_COMPLETE";
				// From here to row 52, column 0 holds spaced text rather than the SecurityAccess
				// member name, so only the row index ties these rows to their rights. For example,
				// row 50 belongs to SecurityAccess.Approve_Reject_Request and pairs it with
				// CAN_APP_REJ_CR_REQUEST.
				SecurityObjectColumns[49, 0] = "Fast Track Revision";
				SecurityObjectColumns[49, 1] = "CAN_FAST_TRACK_REVISE";
				SecurityObjectColumns[50, 0] = "Approve Reject CR Request";
				SecurityObjectColumns[50, 1] = "CAN_APP_REJ_CR_REQUEST";
				SecurityObjectColumns[51, 0] = "Approve Reject CN Request";
				SecurityObjectColumns[51, 1] = "CAN_APP_REJ_CN_REQUEST";
				SecurityObjectColumns[52, 0] = "Manage Workflow";
				SecurityObjectColumns[52, 1] = "CAN_REASSIGN_RESOURCES";
				SecurityObjectColumns[53, 0] = "Ideation_Moderator";
				SecurityObjectColumns[53, 1] = "CAN_MODERATOR";
				SecurityObjectColumns[54, 0] = "Regret";
				SecurityObjectColumns[54, 1] = "CAN_REGRET";
				// Rows 55 to 58 use the prefix USER_ACCESS_ and row 59 uses USR_ACCESS, instead of
				// the CAN_ prefix used by the other rows.
				SecurityObjectColumns[55, 0] = "AddSquadCheckComments";
				SecurityObjectColumns[55, 1] = "USER_ACCESS_SQUADCHECK";
				SecurityObjectColumns[56, 0] = "AddComments";
				SecurityObjectColumns[56, 1] = "USER_ACCESS_COMMENT";
				SecurityObjectColumns[57, 0] = "AddSpecter";
				SecurityObjectColumns[57, 1] = "USER_ACCESS_SPECTER";
				SecurityObjectColumns[58, 0] = "AddMarkup";
				SecurityObjectColumns[58, 1] = "USER_ACCESS_MARKUP";
				// One flag, USR_ACCESS, serves this right, whose text in SecurityObjectRightsMsg
				// names check-out, check-in and replace together.
				SecurityObjectColumns[59, 0] = "CheckOut";
				SecurityObjectColumns[59, 1] = "USR_ACCESS";
				SecurityObjectColumns[60, 0] = "EditObsoletedocuments";
				// Rows 60 and 61 reuse the workflow-completed flags from rows 4 and 10, so the
				// obsolete-document rights read the same flag names as those rights.
				SecurityObjectColumns[60, 1] = "CAN_EDIT_WORKFLOW_COMPLETED";
				SecurityObjectColumns[61, 0] = "ViewObsoletedocuments";
				SecurityObjectColumns[61, 1] = "CAN_VIEW_WORKFLOW_COMPLETED";
				SecurityObjectColumns[62, 0] = "Release_Close";
				SecurityObjectColumns[62, 1] = "CAN_APPROVE";
				SecurityObjectColumns[63, 0] = "Managetaskcode";
				SecurityObjectColumns[63, 1] = "CAN_MANAGE_TASKCODE";
			}		   
			
		}
		/// <summary>
		/// Explicit values 1 to 45 with no gaps. default(LogOperations) is 0, which matches no
		/// member. A new member should take the next unused number so existing numbers keep their
		/// meaning.
		/// </summary>
		public enum LogOperations {
			LogIn = 1,
			LogOut = 2,
			View = 3,
			Copy = 4,
			Print = 5,
			CheckIn = 6,
			CheckOut = 7,
			Replace = 8,
			Add = 9,
			Remove = 10,
			Routing = 11,
			Bypass = 12,
			SentTo = 13,
			Edit = 14,
			Release = 15,
			Reopen = 16,
			Complete = 17,
			ScheduleBaseline = 18,
			Revise = 19,
			Import = 20,
			Export = 21,
			Update = 22,
			Sign = 23,
			Re_Release = 24,
			GenealogyCreation = 25,
			UserCreation = 26,
			SendMail = 27,
			Reassign = 28,
			Specter = 29,
			Attachments = 30,
			Comments = 31,
			ClientComments = 32,
			Markup = 33,
			SquadCheckComments = 34,
			AddReleatedObj = 35,
			Submit = 36,
			AutoSend = 37,
			Flush = 38,
			Acknowledge = 39,
			Hold = 40,
			Resume = 41,
			Close = 42,
			Regret = 43,
			PasswordReset = 44,
			ManageGenoDefProperties = 45
		}
		/// <summary>
		/// Integer document states 0 to 5. Being const, these values are copied into each calling
		/// assembly at compile time, so changing one takes effect only after every caller is
		/// rebuilt.
		/// </summary>
		public static class SecurityDocumentStatus {
			public const int S_WorkInProgress = 0;
			public const int S_Released		  = 1;
			public const int S_WorkflowCompleted = 2;
			public const int S_Approved		= 3;
			public const int S_Cancelled		= 4;
			public const int S_Obsolete		= 5;
		}
		/// <summary>
		/// No is 0, so a field of this type that is never assigned reads as No.
		/// </summary>
		public enum Security_ApplySettings { 
			No	= 0, 
			Yes	= 1 
		}
		/// <summary>
		/// Three exclusive values, not bit flags: combining From_Parent and To_Child with | gives
		/// 3, which names no member.
		/// </summary>
		public enum Security_Inheritance {
			None		= 0,
			From_Parent = 1,
			To_Child	= 2
		}
		/// <summary>
		/// None is 0 and is the default. Group and User sit beside their object-level forms,
		/// ObjectUser = 4 and ObjectGroup = 5, which are separate values.
		/// </summary>
		public enum Security_Res_Type {
			None	    = 0,
			Group	    = 1,
			User	    = 2,
			Default_Property    = 3,
			ObjectUser          = 4,
			ObjectGroup         = 5
		}
		/// <summary>
		/// What CDBManager.ExecuteSQLDirectly returns when all statements ran.
		/// </summary>
		public enum DBStatus {
			Success = 1
		}
		/// <summary>
		/// The SEC_INHERITANCE value after which SaveSecurity writes its log.
		/// </summary>
		public enum InheritenceType {
			WithLog = 1
		}
		/// <summary>
		/// None is 0 and is the default; Geno_Key and Object are the only other values.
		/// </summary>
		public enum Security_Type {
			None	= 0,
			Geno_Key	= 1,
			Object	= 2
		}		    	
		/// <summary>
		/// Shares member names with SecurityAccessType but not numbers: Object is 1 here and 3
		/// there, Stage is 3 here and 4 there. Converting between the two by casting the integer
		/// gives a different member, so map by name.
		/// </summary>
		public enum TypeOfSecurity {
			Object	= 1,
			Level	= 2,
			Stage	= 3,
			StageSecurity = 4
		}		
		/// <summary>
		/// Module = 1 exists only here; TypeOfSecurity has no Module member and has StageSecurity,
		/// which is absent here.
		/// </summary>
		public enum SecurityAccessType {
			Module = 1,
			Level = 2, 
			Object = 3,
			Stage = 4
		}
        
        /// <summary>
        /// Zero-based pair whose default value is Module.
        /// </summary>
        public enum SecurityObject
        {
            Module = 0,
            Object = 1
        }
		//Module Actions
		public enum SecurityObjectType  {
			/// <summary>
			/// Values run 1 to 19 with no gaps and map to SecurityModuleRightsMsg row value - 1.
			/// For example, Project is 1 at row 0, and StatutoryBodyGroup is 19 at row 18, the last
			/// row.
			/// </summary>
			Project = 1,
			WorkBreakdownStructure = 2,
			Transmittal = 3,
			MOM = 4,
			ChangeRequest = 5,
			ChangeNote = 6,
			Workflow= 7,
			TimeSheet = 8,
			Reports = 9,
			Masters = 10,
			Ideation = 11,
			CertificationBreakdownStructure = 12,
			DashBoard = 13,
			ProductStructure = 14 ,
			Documents = 15,
			Task = 16,
			Part = 17,
            FactoryOrder = 18,
            StatutoryBodyGroup = 19
		}
		/// <summary>
		/// Values are neither contiguous nor in declaration order: 20, 24, 25 and 31 to 38 are
		/// unused, and General = 30 follows Package = 40. Enum.GetValues returns the members sorted
		/// by value, not in the order written here. The numbering also differs from
		/// SecurityObjectType, where Project is 1 rather than 5, so casting between the two enums
		/// gives a different member.
		/// </summary>
		public enum Objects {
			Document = 0,
			Task = 1,
			Part = 2,
			ChangeRequest = 3,
			ChangeNote = 4,
			Project = 5,
			WorkBreakdownStructure = 6,
			Masters = 7,
			ProductStructrue = 8,
			MinutesofMeeting = 9,
			PartGroup = 10,
			ProjectLineItem = 11,
			WorkFlow = 12,
			Transmittal = 13,
			TimeSheet = 14,
			None = 15,			
			Reports = 16,
			CertificationBreakdownStructure = 17,
            /// <summary>
            /// 502 sits far outside the other values, which stop at 40 apart from Genealogy = 99.
            /// </summary>
            BomUsage = 502,
			WrenchBlog = 18,
			Correspondence = 19,
			MOM_Action = 21,
			Dashboard = 22,
			WBSMaster_task = 23,
			/// <summary>
			/// FO is 26, unrelated to SecurityObjectType.FactoryOrder = 18.
			/// </summary>
			FO = 26,
            PersonalFolder = 27,
            Enquiry = 28,
            SubFolder = 29,
            Submittal=39,
            Package = 40,
            General = 30,
			Genealogy = 99,
		}
		/// <summary>
		/// Each value is the row index into SecurityObjectRightsMsg and SecurityObjectColumns. For
		/// example, (int)SecurityAccess.CheckOut is 59, which selects the column USR_ACCESS. The
		/// values other than None must stay contiguous from 0 to 63 to keep within both arrays' bounds.
		/// </summary>
		public enum SecurityAccess {
			/// <summary>
			/// No right: no row of the rights tables is indexed by it.
			/// </summary>
			None = -1,
			/// <summary>
			/// Create is 0, so a zero-initialized SecurityAccess reads as Create, not None.
			/// </summary>
			Create = 0,
            Edit = 1,
            EditWorkinProgress  = 2,
            EditTransmittalReleased = 3,
            EditWorkflowCompleted  = 4,
            CancelOthersCheckout = 5,
            Copy  = 6,
            Delete = 7,
            ViewWorkinProgress   = 8,
            ViewTransmittalReleased = 9,
            ViewWorkflowCompleted  = 10,
            ViewSpecter  = 11,
            ViewOldRevisions = 12,
            Release  = 13,
            RaiseChagneRequest = 14,
            Approve  = 15,
            ApproveChagneRequest  = 16,
            BypassWorkflow = 17,
            BypassWorkflowFromAnyStage  = 18,
            SendScanRequest = 19,
            ApproveScanRequest   = 20,
            SendPrintRequest = 21,
            ApprovePrintRequest = 22,
            HandlePrintRequest = 23,
            HandleScanRequest = 24,
            AddAttachment  = 25,
            UpdateApprovalStatusCode = 26,
            ReassignResource = 27,
            ConvertToPDF = 28,
            Obsolete = 29,
            Revoke = 30,
            Print = 31,
            Reject = 32,
            Revise = 33,
            CreateBOM = 34,
            EditBOM = 35,
            ViewBOM = 36,
            CompleteBOM = 37,
            ReleaseBOM = 38,
            RemoveBOM = 39,
            ReviseBOM = 40,
            FastTrackOnBOM = 41,
            ApproveCRRequestOfBOM = 42,
            ApproveCNRequestOfBOM = 43,
            FastTrackOnPart = 44,
            ApproveCRRequestOfPart = 45,
            ApproveCNRequestOfPart = 46,         
            View = 47,
            Complete = 48,
            Fast_Track = 49, 
            Approve_Reject_Request = 50,
            Approve_Reject_CN_Request = 51,
            /// <summary>
            /// Row 52 of SecurityObjectColumns holds CAN_REASSIGN_RESOURCES, the same flag as
            /// ReassignResource = 27.
            /// </summary>
            Assign_Reassign_Resourse = 52,
            Ideation_Moderator = 53,
            Regret = 54,
            AddSquadCheckComments = 55,
            AddComments = 56,
            AddSpecter = 57,             
            AddMarkup = 58,
            CheckOut = 59,
            EditObsoletedocuments = 60,
            ViewObsoletedocuments = 61,
            /// <summary>
            /// Row 62 pairs this right with CAN_APPROVE, the same flag as Approve = 15.
            /// </summary>
            Release_Close = 62,
            Managetaskcode = 63
		};
		/// <summary>
		/// Three-state outcome rather than a bool. Deny is 0, so an unassigned field reads as Deny,
		/// not Unspecfiled.
		/// </summary>
		public enum SecurityAccessValues {
			Deny = 0,
			Permitted = 1,
			Unspecfiled = 2
		}		
		/// <summary>
		/// Masters = 0 is the default. Values 0 to 13 are contiguous, 14 to 20 are unused, and
		/// numbering resumes at 21.
		/// </summary>
		public enum SecurityMastersDetails {
			Masters = 0,
			ChangeManagement = 1,
			Check_list = 2,
			CRMS = 3,
			Custom_Characteristic = 4,
			Document = 5,
			Number_Generation = 6,
			Others = 7,
			Part = 8,
			Product_Structure = 9,
			Project = 10,
			Resources = 11,
			Scheduling = 12,
			WrenchBlog = 13,
			/// <summary>
			/// Numbering jumps from WrenchBlog = 13 to 21 here, so values 14 to 20 name no member.
			/// </summary>
			CauseCodes = 21,
			ChangeRequestNarration = 22,
			CRCategoryMaster = 23,
			ReasonChange = 24,
			CheckLists = 25,
			MasterListofChecks = 26,
			ItemCharMaster = 27,
			ItemClassCharLink = 28,
			CertificateMaster = 29,
			Characteristics = 30,
			CharacteristicSecurity = 31,
			ClassCharactericsLink = 32,
			/// <summary>
			/// Classes is 34; value 33 names no member.
			/// </summary>
			Classes = 34,
			ObjectClassLink = 35,
			ApprovalReqCode = 36,
			ApprovalStatCode = 37,
			AssociationPurpose = 38,
			InternalStatCode = 39,
			LifeCycleMaster = 40,
			LinkTypeMaster = 41,
			SheetSize = 42,
			TemplateMaster_Mapp_Unmapp = 43,
			BlockMaster = 44,
			TemplateMaster = 45,
			ActionPoints = 46,
			ActionTypeMast = 47,
			ActivityMaster = 48,
			CustomTemplateMapping = 49,
			Disciplines = 50,
			Comments = 51,			
			PrintPurposes = 52,
			RevisionSeries = 53, 
			TransmittalTemplate = 54,
			TransmittalType = 55,
			UOM = 56,
			PartTypeMaster = 57,
			ShapeMaster = 58,
			SourceMaster = 59,
			BOMGroupMaster = 60,
			BOMUsageMaster = 61,
			ConversionTypeMaster = 62,
			SubItemSeriesMaster = 63,
			ProjectPositionMaster = 64,
			ProjectType = 65,
			SystemMaster = 66,
			Customers = 67,
			MeetingBoard = 68,
			Otherunits = 69,
			Approvers = 70,
			Vendors = 71,
			TaskGenealogy = 72,
			WBSMaster = 73,
			ConfigurableTemplateMapping = 74,
			BlogDiscussionGroups = 75,
			BlogRatingCriteria = 76,
			BlogRatingCriteriaGroup = 77,
			/// <summary>
			/// NotificationCalendarMaster = 78 is the highest value in this enum.
			/// </summary>
			NotificationCalendarMaster = 78
		}
	}
}
