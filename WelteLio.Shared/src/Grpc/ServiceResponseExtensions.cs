using System;
using System.Threading.Tasks;
using Grpc.Core;
using System.Runtime.CompilerServices;

namespace WelteLio.Shared.Grpc
{
    /// <summary>
    /// Extension methods for Grpc.Core.IServerStreamWriter with T to standardize error responses across all gRPC services.
    /// Provides a unified pattern for streaming error responses with consistent payload structures.
    /// </summary>
    public static class ServiceResponseExtensions
    {
        /// <summary>
        /// Writes a standard error response to the stream writer with the provided payload structure.
        /// </summary>
        /// <typeparam name="TResponse">The response type generated from your .proto file</typeparam>
        /// <param name="writer">The IServerStreamWriter to write the response to</param>
        /// <param name="message">The error message to include in the response (will be prefixed with "Error: ")</param>
        /// <param name="responseFactory">Factory function that takes (data, statusCode, isComplete) and creates a response object</param>
        /// <param name="statusCode">The HTTP status code for the error (defaults to 500)</param>
        /// <param name="isComplete">Whether this is the final response in the stream (defaults to true)</param>
        /// <returns>A task representing the asynchronous write operation</returns>
        /// <example>
        /// await writer.WriteErrorAsync("Token is required", 
        ///     (data, statusCode, isComplete) => new GitCommitResponse { 
        ///         Data = data, 
        ///         StatusCode = statusCode, 
        ///         IsComplete = isComplete 
        ///     }, 
        ///     401);
        /// </example>
        public static async Task WriteErrorAsync<TResponse>(
            this IServerStreamWriter<TResponse> writer,
            string message,
            Func<string, int, bool, TResponse> responseFactory,
            int statusCode = 500,
            bool isComplete = true)
        {
            // Every error text gets the same shape, "Error: " + message + "\n". For example,
            // "Token is required" becomes "Error: Token is required\n". The trailing newline keeps
            // streamed messages on separate lines when a client joins the Data fields together.
            // The token checks below look for words inside this composed text.
            await writer.WriteAsync(responseFactory($"Error: {message}\n", statusCode, isComplete));
        }

        /// <summary>
        /// Writes a standard error response to the stream writer with separate user-facing data and error message.
        /// Useful for responses that need both a user-readable message and a technical error detail.
        /// </summary>
        /// <typeparam name="TResponse">The response type generated from your .proto file</typeparam>
        /// <param name="writer">The IServerStreamWriter to write the response to</param>
        /// <param name="message">The user-facing error message to include in Data field (will be prefixed with "Error: ")</param>
        /// <param name="errorMessage">The technical error message for the ErrorMessage field</param>
        /// <param name="responseFactory">Factory function that takes (data, errorMessage, isError, isComplete) and creates a response object</param>
        /// <param name="isComplete">Whether this is the final response in the stream (defaults to true)</param>
        /// <returns>A task representing the asynchronous write operation</returns>
        /// <example>
        /// await writer.WriteErrorAsync("GitHub token is required", ex.Message, 
        ///     (data, errorMessage, isError, isComplete) => new CreateBranchResponse { 
        ///         Data = data, 
        ///         ErrorMessage = errorMessage,
        ///         IsError = isError,
        ///         IsComplete = isComplete 
        ///     });
        /// </example>
        public static async Task WriteErrorAsync<TResponse>(
            this IServerStreamWriter<TResponse> writer,
            string message,
            string errorMessage,
            Func<string, string, bool, bool, TResponse> responseFactory,
            bool isComplete = true)
        {
            // isError is always true here, so callers cannot send an error reply flagged as
            // success. Only the user-facing text gets the "Error: " prefix and newline.
            // errorMessage is passed through unchanged.
            await writer.WriteAsync(responseFactory($"Error: {message}\n", errorMessage, true, isComplete));
        }

        /// <summary>
        /// Writes a standard error response to the stream writer with a specific exit code.
        /// Useful for operations that have defined exit codes (like test execution).
        /// </summary>
        /// <typeparam name="TResponse">The response type generated from your .proto file</typeparam>
        /// <param name="writer">The IServerStreamWriter to write the response to</param>
        /// <param name="message">The error message to include in the response (will be prefixed with "Error: ")</param>
        /// <param name="exitCode">The process exit code to include in the response</param>
        /// <param name="responseFactory">Factory function that takes (data, isError, exitCode, isComplete) and creates a response object</param>
        /// <param name="isComplete">Whether this is the final response in the stream (defaults to true)</param>
        /// <returns>A task representing the asynchronous write operation</returns>
        /// <example>
        /// await writer.WriteErrorAsync("Missing required arguments", 404,
        ///     (data, isError, exitCode, isComplete) => new RunXUnitTestsResponse { 
        ///         Data = data, 
        ///         IsError = isError,
        ///         ExitCode = exitCode,
        ///         IsComplete = isComplete 
        ///     });
        /// </example>
        public static async Task WriteErrorAsync<TResponse>(
            this IServerStreamWriter<TResponse> writer,
            string message,
            int exitCode,
            Func<string, bool, int, bool, TResponse> responseFactory,
            bool isComplete = true)
        {
            // The exit code goes through exactly as given. It is a process-style code, not an HTTP
            // status, and isError is always true whatever its value, including zero.
            await writer.WriteAsync(responseFactory($"Error: {message}\n", true, exitCode, isComplete));
        }

        /// <summary>
        /// Writes a token rejection error response to the stream writer.
        /// Provides a standardized message and status code for token validation failures.
        /// </summary>
        /// <typeparam name="TResponse">The response type generated from your .proto file</typeparam>
        /// <param name="writer">The IServerStreamWriter to write the response to</param>
        /// <param name="responseFactory">Factory function that takes (data, statusCode, isComplete) and creates a response object</param>
        /// <returns>A task representing the asynchronous write operation</returns>
        /// <example>
        /// await writer.WriteTokenRejectionErrorAsync(
        ///     (data, statusCode, isComplete) => new GitCommitResponse { 
        ///         Data = data, 
        ///         StatusCode = statusCode, 
        ///         IsComplete = isComplete 
        ///     });
        /// </example>
        public static async Task WriteTokenRejectionErrorAsync<TResponse>(
            this IServerStreamWriter<TResponse> writer,
            Func<string, int, bool, TResponse> responseFactory)
        {
            // The status code 401 is the same one WriteUnauthorizedErrorAsync uses. It is this
            // fixed wording that lets IsTokenRejectionError tell a token rejection apart from
            // other 401 replies.
            await writer.WriteErrorAsync("Invalid or expired token", responseFactory, statusCode: 401);
        }

        /// <summary>
        /// Writes a token required error response to the stream writer.
        /// Provides a standardized message and status code for missing token scenarios.
        /// </summary>
        /// <typeparam name="TResponse">The response type generated from your .proto file</typeparam>
        /// <param name="writer">The IServerStreamWriter to write the response to</param>
        /// <param name="responseFactory">Factory function that takes (data, statusCode, isComplete) and creates a response object</param>
        /// <returns>A task representing the asynchronous write operation</returns>
        /// <example>
        /// await writer.WriteTokenRequiredErrorAsync(
        ///     (data, statusCode, isComplete) => new GitCommitResponse { 
        ///         Data = data, 
        ///         StatusCode = statusCode, 
        ///         IsComplete = isComplete 
        ///     });
        /// </example>
        public static async Task WriteTokenRequiredErrorAsync<TResponse>(
            this IServerStreamWriter<TResponse> writer,
            Func<string, int, bool, TResponse> responseFactory)
        {
            // Also 401, because a missing token is treated the same as a rejected one. The word
            // "required" in this text is one of the words IsTokenRejectionError looks for.
            await writer.WriteErrorAsync("Token is required", responseFactory, statusCode: 401);
        }

        /// <summary>
        /// Writes a validation error response to the stream writer.
        /// Provides a standardized message and status code for input validation failures.
        /// </summary>
        /// <typeparam name="TResponse">The response type generated from your .proto file</typeparam>
        /// <param name="writer">The IServerStreamWriter to write the response to</param>
        /// <param name="fieldName">The name of the field that failed validation</param>
        /// <param name="responseFactory">Factory function that takes (data, statusCode, isComplete) and creates a response object</param>
        /// <returns>A task representing the asynchronous write operation</returns>
        /// <example>
        /// await writer.WriteValidationErrorAsync("username", 
        ///     (data, statusCode, isComplete) => new CreateProjectResponse { 
        ///         Data = data, 
        ///         StatusCode = statusCode, 
        ///         IsComplete = isComplete 
        ///     });
        /// </example>
        public static async Task WriteValidationErrorAsync<TResponse>(
            this IServerStreamWriter<TResponse> writer,
            string fieldName,
            Func<string, int, bool, TResponse> responseFactory)
        {
            // fieldName is placed into the text as given. A null fieldName gives "Error:  is
            // required\n". A field whose name contains "token" will also match
            // IsTokenRejectionError.
            await writer.WriteErrorAsync($"{fieldName} is required", responseFactory, statusCode: 400);
        }

        /// <summary>
        /// Writes a standard error response with UNAUTHORIZED status code.
        /// </summary>
        /// <typeparam name="TResponse">The response type generated from your .proto file</typeparam>
        /// <param name="writer">The IServerStreamWriter to write the response to</param>
        /// <param name="message">The error message to display (will be prefixed with "Error: ")</param>
        /// <param name="responseFactory">Factory function that takes (data, statusCode, isComplete) and creates a response object</param>
        /// <returns>A task representing the asynchronous write operation</returns>
        public static async Task WriteUnauthorizedErrorAsync<TResponse>(
            this IServerStreamWriter<TResponse> writer,
            string message,
            Func<string, int, bool, TResponse> responseFactory)
        {
            // These status-specific writers only fix the code and always complete the stream. For
            // an error that is not the last reply, call WriteErrorAsync directly with isComplete
            // false.
            await writer.WriteErrorAsync(message, responseFactory, statusCode: 401);
        }

        /// <summary>
        /// Writes a standard error response with FORBIDDEN status code.
        /// </summary>
        /// <typeparam name="TResponse">The response type generated from your .proto file</typeparam>
        /// <param name="writer">The IServerStreamWriter to write the response to</param>
        /// <param name="message">The error message to display (will be prefixed with "Error: ")</param>
        /// <param name="responseFactory">Factory function that takes (data, statusCode, isComplete) and creates a response object</param>
        /// <returns>A task representing the asynchronous write operation</returns>
        public static async Task WriteForbiddenErrorAsync<TResponse>(
            this IServerStreamWriter<TResponse> writer,
            string message,
            Func<string, int, bool, TResponse> responseFactory)
        {
            await writer.WriteErrorAsync(message, responseFactory, statusCode: 403);
        }

        /// <summary>
        /// Writes a standard error response with NOT_FOUND status code.
        /// </summary>
        /// <typeparam name="TResponse">The response type generated from your .proto file</typeparam>
        /// <param name="writer">The IServerStreamWriter to write the response to</param>
        /// <param name="resourceName">The name of the resource that was not found</param>
        /// <param name="responseFactory">Factory function that takes (data, statusCode, isComplete) and creates a response object</param>
        /// <returns>A task representing the asynchronous write operation</returns>
        public static async Task WriteNotFoundErrorAsync<TResponse>(
            this IServerStreamWriter<TResponse> writer,
            string resourceName,
            Func<string, int, bool, TResponse> responseFactory)
        {
            // resourceName is placed into the text as given, for example "repo" becomes "Error:
            // repo not found\n".
            await writer.WriteErrorAsync($"{resourceName} not found", responseFactory, statusCode: 404);
        }

        /// <summary>
        /// Writes a standard error response with INTERNAL_SERVER_ERROR status code.
        /// </summary>
        /// <typeparam name="TResponse">The response type generated from your .proto file</typeparam>
        /// <param name="writer">The IServerStreamWriter to write the response to</param>
        /// <param name="message">The error message to display (will be prefixed with "Error: ")</param>
        /// <param name="responseFactory">Factory function that takes (data, statusCode, isComplete) and creates a response object</param>
        /// <returns>A task representing the asynchronous write operation</returns>
        public static async Task WriteInternalErrorAsync<TResponse>(
            this IServerStreamWriter<TResponse> writer,
            string message,
            Func<string, int, bool, TResponse> responseFactory)
        {
            await writer.WriteErrorAsync(message, responseFactory, statusCode: 500);
        }

        /// <summary>
        /// Writes a standard error response with BAD_REQUEST status code.
        /// </summary>
        /// <typeparam name="TResponse">The response type generated from your .proto file</typeparam>
        /// <param name="writer">The IServerStreamWriter to write the response to</param>
        /// <param name="message">The error message to display (will be prefixed with "Error: ")</param>
        /// <param name="responseFactory">Factory function that takes (data, statusCode, isComplete) and creates a response object</param>
        /// <returns>A task representing the asynchronous write operation</returns>
        public static async Task WriteBadRequestErrorAsync<TResponse>(
            this IServerStreamWriter<TResponse> writer,
            string message,
            Func<string, int, bool, TResponse> responseFactory)
        {
            await writer.WriteErrorAsync(message, responseFactory, statusCode: 400);
        }

        /// <summary>
        /// Writes a success response to the stream writer.
        /// Provides a standardized way to send non-error responses with consistent formatting.
        /// </summary>
        /// <typeparam name="TResponse">The response type generated from your .proto file</typeparam>
        /// <param name="writer">The IServerStreamWriter to write the response to</param>
        /// <param name="data">The data content to include in the response (progress message or other result)</param>
        /// <param name="responseFactory">Factory function that takes (data, isError, isComplete) and creates a response object</param>
        /// <param name="isComplete">Whether this is the final response in the stream (defaults to true)</param>
        /// <returns>A task representing the asynchronous write operation</returns>
        /// <example>
        /// await writer.WriteSuccessAsync("Processing...", 
        ///     (data, isError, isComplete) => new GitCommitResponse { 
        ///         Data = data, 
        ///         IsError = isError, 
        ///         IsComplete = isComplete 
        ///     }, 
        ///     false);
        /// </example>
        public static async Task WriteSuccessAsync<TResponse>(
            this IServerStreamWriter<TResponse> writer,
            string data,
            Func<string, bool, bool, TResponse> responseFactory,
            bool isComplete = true)
        {
            // isError is always false, and data goes through with no prefix or newline added,
            // unlike the error writers. Passing isComplete false lets progress lines be sent
            // before a final reply.
            await writer.WriteAsync(responseFactory(data, false, isComplete));
        }

        /// <summary>
        /// Checks if a response contains token rejection text that should trigger token removal from persistence.
        /// This helps prevent invalid tokens from being persisted and used in subsequent operations.
        /// </summary>
        /// <param name="responseData">The data from the response stream to check</param>
        /// <returns>True if the response indicates token rejection, false otherwise</returns>
        /// <example>
        /// if (response.IsError && ServiceResponseExtensions.IsTokenRejectionError(response.Data))
        /// {
        ///     // Remove the token from persistence
        /// }
        /// </example>
        public static bool IsTokenRejectionError(string responseData)
        {
            // Null and empty data are treated as "not a rejection", so a reply with no Data never
            // causes the stored token to be discarded.
            if (string.IsNullOrEmpty(responseData))
                return false;

            // ToLower uses the current culture, so the case folding can differ between machines.
            // The words checked are plain ASCII, so "TOKEN EXPIRED" and "Token Expired" both
            // match.
            var dataLower = responseData.ToLower();
            // Matching is by substring, not by whole word, so any text holding "token" plus one of
            // "invalid", "expired" or "required" counts. That covers all three fixed messages
            // written above: "Error: Invalid or expired token\n" matches on "invalid" and
            // "expired", and "Error: Token is required\n" matches on "required". It also matches
            // caller text such as "Error: token is required\n", which WriteValidationErrorAsync
            // gives for fieldName "token". Rewording either fixed message so it loses one of these
            // words means this check stops firing for it, and the stored token is kept.
            return dataLower.Contains("token") &&
                   (dataLower.Contains("invalid") || dataLower.Contains("expired") || dataLower.Contains("required"));
        }

        /// <summary>
        /// Checks if an exception message indicates a token validation error that should trigger token removal from persistence.
        /// This helps prevent invalid tokens from being persisted and used in subsequent operations.
        /// </summary>
        /// <param name="exception">The exception to check</param>
        /// <returns>True if the exception message indicates token rejection, false otherwise</returns>
        /// <example>
        /// catch (InvalidOperationException ex)
        /// {
        ///     if (ServiceResponseExtensions.IsTokenException(ex))
        ///     {
        ///         // Remove the token from persistence
        ///     }
        /// }
        /// </example>
        public static bool IsTokenException(System.Exception exception)
        {
            // Only a null exception is guarded here. The message is read directly afterwards.
            if (exception == null)
                return false;

            // The same word test as IsTokenRejectionError, run on the exception message alone.
            // Inner exceptions are not looked at, so a token failure wrapped in another exception
            // only matches if the outer message repeats the words. Keep the two word lists in
            // step, or a reply and an exception that carry the same text will be judged
            // differently.
            var errorMessage = exception.Message.ToLower();
            return errorMessage.Contains("token") &&
                   (errorMessage.Contains("invalid") || errorMessage.Contains("expired") || errorMessage.Contains("required"));
        }
    }
}
