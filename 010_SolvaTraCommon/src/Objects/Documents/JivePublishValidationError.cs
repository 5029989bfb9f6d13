/*
 * Wraps one publish-validation failure: an error code, the server's message and the server's
 * parameters, all fixed at construction. FormatMessage turns the code into a localized text by
 * filling a resource template with the arguments given to the call. Codes without a template fall
 * back to the raw server message. ToString gives a bracketed summary of all three stored values.
 */
using SolvaTra.Common.Strings;
using SolvaTra.Common.Utilities;

namespace SolvaTra.Common.Objects.Documents
{
	public class JivePublishValidationError
	{
		private readonly JivePublishValidateErrorCode _errorCode;
		private readonly string _serverMessage;
		private readonly string[] _parameters;

		public JivePublishValidationError(JivePublishValidateErrorCode errorCode, string message, string[] parameters)
		{
			_errorCode = errorCode;
			_serverMessage = message;
			_parameters = parameters;
		}

		public string[] Parameters
		{
			get { return _parameters; }
		}

		public JivePublishValidateErrorCode ErrorCode
		{
			get { return _errorCode; }
		}

		public string ServerMessage
		{
			get { return _serverMessage; }
		}

		/// <summary>
		/// Templates are filled from this call's own arguments, not from the Parameters captured at
		/// construction, so a caller who wants those must pass them in. string.Format throws
		/// FormatException if a template names more placeholders than the arguments supply. An
		/// explicit null array raises ArgumentNullException, while calling with no arguments passes
		/// an empty array.
		/// </summary>
		public string FormatMessage(params object[] parameters)
		{
			string formattedErrorMessage;

			switch (_errorCode)
			{
				case JivePublishValidateErrorCode.NO_CONTAINER_FOUND:
					formattedErrorMessage = string.Format(GStrings.JivePublishValidationError_ContainerNotFound, parameters);
					break;
				case JivePublishValidateErrorCode.NOT_AUTHORIZED_ACCESS_CONTAINER:
					formattedErrorMessage = string.Format(GStrings.JivePublishValidationError_NotAuthorizedToContainer, parameters);
					break;
				case JivePublishValidateErrorCode.NOT_AUTHORIZED_PUBLISH_DOCUMENT:
					formattedErrorMessage = string.Format(GStrings.JivePublishValidationError_NotAuthorizedToUpload, parameters);
					break;
				case JivePublishValidateErrorCode.DOCUMENT_WITH_SUBJECT_ALREADY_EXIT:
					formattedErrorMessage = string.Format(GStrings.JivePublishValidationError_SubjectAlreadyExists, parameters);
					break;
				case JivePublishValidateErrorCode.CONTENT_TYPE_NOT_ALLOWED:
					// This code, and also POLICY_NOT_ALLOWED, SUBJECT_EMPTY,
					// NOT_AUTHORIZED_EDIT_POLICIES and FILE_UPLOAD_DISABLED, returns fixed
					// resource text and ignores any arguments.
					formattedErrorMessage = GStrings.JivePublishValidationError_ContentTypeNotAllowed;
					break;
				case JivePublishValidateErrorCode.FILE_SIZE_EXCEEDED_MAX:
					formattedErrorMessage = string.Format(GStrings.JivePublishValidationError_FileSizeExceeded, parameters);
					break;
				case JivePublishValidateErrorCode.CATEGORY_ID_NOT_FOUND:
					formattedErrorMessage = string.Format(GStrings.JivePublishValidationError_CategoryNotFound, parameters);
					break;
				case JivePublishValidateErrorCode.POLICY_NOT_ALLOWED:
					formattedErrorMessage = GStrings.JivePublishValidationError_InvalidPolicy;
					break;
				case JivePublishValidateErrorCode.EDITOR_ID_NOT_FOUND:
					formattedErrorMessage = string.Format(GStrings.JivePublishValidationError_EditorNotFound, parameters);
					break;
				case JivePublishValidateErrorCode.VIEWER_ID_NOT_FOUND:
					formattedErrorMessage = string.Format(GStrings.JivePublishValidationError_ViewerNotFound, parameters);
					break;
				case JivePublishValidateErrorCode.SUBJECT_LENGTH_EXCEEDED_MAX:
					formattedErrorMessage = string.Format(GStrings.JivePublishValidationError_SubjectLengthTooLong, parameters);
					break;
				case JivePublishValidateErrorCode.TAG_LENGTH_EXCEEDED_MAX:
					formattedErrorMessage = string.Format(GStrings.JivePublishValidationError_TagLengthTooLong, parameters);
					break;
				case JivePublishValidateErrorCode.CATEGORY_NOT_MATCHING_CONTAINER:
					formattedErrorMessage = string.Format(GStrings.JivePublishValidationError_CategoryNotMatchContainer, parameters);
					break;
				case JivePublishValidateErrorCode.CATEGORIES_NOT_ALLOWED_IN_USER_CONTAINER:
					formattedErrorMessage = string.Format(GStrings.JivePublishValidationError_CategoriesNotAllowed, parameters);
					break;
				case JivePublishValidateErrorCode.SUBJECT_EMPTY:
					formattedErrorMessage = GStrings.JivePublishValidationError_MissingTitle;
					break;

				case JivePublishValidateErrorCode.DOCUMENT_NOT_FOUND:
					formattedErrorMessage = string.Format(GStrings.JivePublishValidationError_DocumentNotFound, parameters);
					break;
				case JivePublishValidateErrorCode.NOT_AUTHORIZED_UPDATE_DOCUMENT:
					formattedErrorMessage = string.Format(GStrings.JivePublishValidationError_NotAuthorizedUpdateDocument, parameters);
					break;
				case JivePublishValidateErrorCode.EDITOR_ID_NOT_ALLOWED:
					formattedErrorMessage = string.Format(GStrings.JivePublishValidationError_EditorNotAllowed, parameters);
					break;
				case JivePublishValidateErrorCode.NOT_AUTHORIZED_EDIT_POLICIES:
					formattedErrorMessage = GStrings.JivePublishValidationError_NotAuthorizedToEditPolicies;
					break;
				case JivePublishValidateErrorCode.FILE_UPLOAD_DISABLED:
					formattedErrorMessage = GStrings.JivePublishValidationError_DocumentUploadDisabled;
					break;
				case JivePublishValidateErrorCode.DOCUMENT_BEING_EDITED:
					formattedErrorMessage = string.Format(GStrings.JivePublishValidationError_DocumentBeingEdited, parameters);
					break;

				// Any code not listed, including one added to the enum later, shows the server's
				// message as it arrived. That message may be null.
				default:
					formattedErrorMessage = _serverMessage;
					break;
			}
			return formattedErrorMessage;
		}

		public override string ToString()
		{
			// For example, a code of SUBJECT_EMPTY gives "[SUBJECT_EMPTY message:<server text>
			// params: <joined parameters>]". The parameters go through AsSafe before JoinArray.
			return string.Format("[{0} message:{1} params: {2}]",
				_errorCode,
				_serverMessage,
				_parameters.AsSafe().JoinArray());
		}
	}
}
