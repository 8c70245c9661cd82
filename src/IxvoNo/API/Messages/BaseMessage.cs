/*
 * Forms the shared base for all request/response messages. A subclass sets request in its
 * constructor. Whoever handles the reply then calls one of the ClaimResponse overloads. The
 * generic layer decodes the reply through PacketToRX into a pooled Deferred and exposes it as a
 * promise. Error codes are turned into typed exceptions. Failures reach both the OnException
 * callback and the promise rejection, in that order.
 */
using System;
using IxvoNo.API.Enums;
using IxvoNo.Common.LogHelper;
using IxvoNo.Common.Promises;
using IxvoNo.DTS.Exceptions;

namespace IxvoNo.API.Messages
{
    public abstract class BaseMessage
    {
        /// <summary>
        /// Defaults to a no-op lambda, so ClaimResponse(Exception) can call it directly without a
        /// null check.
        /// </summary>
        public Action<Exception> OnException = _ => {};

        /// <summary>
        /// Must be assigned by each subclass constructor, because Request and
        /// ServerErrorToException read it.
        /// </summary>
        protected Packet request;

        public Packet Request => request;

        /// <summary>
        /// Completes the message without a reply packet; the generic subclass resolves it with
        /// default(RX).
        /// </summary>
        public abstract void ClaimResponse();

        public abstract void ClaimResponse(Packet packet);

        /// <summary>
        /// Defaults to false; CREATE_NEW_DOCUMENT overrides it to true.
        /// </summary>
        public virtual bool AllowDeferredSending => false;

        public virtual void ClaimResponse(Exception exception)
        {
            OnException(exception);
        }

        /// <summary>
        /// Maps a non-success status to an exception type. Related codes share a type: the four
        /// server or database failures all become ServerOperationFailedException. Any code without
        /// a case, including one added later, falls to a plain Exception whose message names the
        /// code.
        /// </summary>
        public Exception ServerErrorToException(ServerError error)
        {
            switch (error)
            {
                case ServerError.ERROR_BAD_DATA:
                case ServerError.ERROR_SERVER_ERROR:
                case ServerError.ERROR_DB_ERROR:
                case ServerError.ERROR_DB_CONNECTION_ERROR:
                    return new ServerOperationFailedException();

                // These messages include request.opCode, so the exception says which message type
                // failed.
                case ServerError.ERROR_MUST_BE_LOGGED:
                case ServerError.ERROR_MUST_NOT_BE_LOGGED:
                    return new AuthenticationFailureException($"message of type {request.opCode} requires another auth state");

                case ServerError.ERROR_NOT_FOUND:
                case ServerError.ERROR_FILE_NOT_FOUND:
                case ServerError.RECORD_NOT_FOUND:
                    return new NotFoundException($"message of type {request.opCode} completed with not found result");

                case ServerError.TEAM_NAME_CAN_NOT_BE_EMPTY:
                    return new ErrorEmptyTeamNameException();

                case ServerError.DISPLAY_NAME_CAN_NOT_BE_EMPTY:
                    return new ErrorEmptyUserNameException();

                case ServerError.EMAIL_CAN_NOT_BE_EMPTY:
                    return new ErrorEmptyEmailException();

                case ServerError.INVALID_EMAIL_FORMAT:
                    return new ErrorInvalidEmailFormatException();
                
                case ServerError.PASSWORD_CAN_NOT_BE_EMPTY:
                    return new ErrorEmptyUserPasswordException();

                case ServerError.ERROR_ALREADY_EXISTS:
                    return new AlreadyExistsException();

                case ServerError.ERROR_FILE_SAVE_ERROR:
                    return new ErrorFileWriteFailedException();

                // A cache error is reported as a file-read failure.
                case ServerError.ERROR_CACHE_ERROR:
                    return new ErrorFileReadFailedException();

                case ServerError.ERROR_DISCONNECTED:
                    return new DisconnectException();

                case ServerError.ERROR_EMAIL_ALREADY_EXISTS:
                    return new ErrorUserNameOrEmailAlreadyExistsException();

                case ServerError.ERROR_SENDING_EMAIL:
                    return new ErrorWithEmailSendingException();

                case ServerError.ERROR_PROXY_CONNECTION:
                    return new ErrorProxyConnectionException();

                case ServerError.ERROR_SERVER_DNS_RESOLVE:
                    return new ErrorServerDnsResolveException();

                default:
                    return new Exception($"server answered with error: {error}");
            }
        }
    }

    /// <summary>
    /// Adds a typed result, delivered through a promise taken from a pool when the message is
    /// created.
    /// </summary>
    public abstract class BaseMessage<RX> : BaseMessage
    {
        private readonly Deferred<RX> deferredResponse = Deferred<RX>.GetFromPool();

        public IPromise<RX> Promise => deferredResponse;

        /// <summary>
        /// Resolves with default(RX), so a caller of this path gets, for example, null for a class
        /// result or zeroed fields for a struct.
        /// </summary>
        public override void ClaimResponse()
        {
            deferredResponse.Resolve(default);
        }

        /// <summary>
        /// Decodes the reply, then settles the promise exactly once: it rejects if decoding throws,
        /// resolves if the status is ERROR_NONE, and otherwise rejects with the mapped exception.
        /// </summary>
        public override void ClaimResponse(Packet packet)
        {
            RX response = default;
            ServerError error = ServerError.ERROR_NONE;

            try
            {
                PacketToRX(packet, out response, out error);
            }
            catch (Exception ex)
            {
                // The exception reaches OnException and rejects the promise before it is logged,
                // and the early return keeps a partly read response from resolving.
                ClaimResponse(ex);
                Collector.LogException(ex);
                return;
            }

            if (error == ServerError.ERROR_NONE)
                deferredResponse.Resolve(response);
            else
                ClaimResponse(ServerErrorToException(error));
        }

        protected abstract void PacketToRX(Packet packet, out RX response, out ServerError error);

        /// <summary>
        /// Runs the base callback first and then rejects, so OnException sees the failure before
        /// promise handlers do.
        /// </summary>
        public override void ClaimResponse(Exception exception)
        {
            base.ClaimResponse(exception);
            deferredResponse.Reject(exception);
        }
    }
}
