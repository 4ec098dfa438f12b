#pragma warning disable 0414, 1591, 8981
#region Designer generated code

using grpc = global::Grpc.Core;
using pbr = global::Google.Protobuf.Reflection;

namespace WelteLio.Grpc {

#region Enums
/// <summary>
/// Submit-prompt outcome. Surfaces the four-way disposition
/// of a SubmitPrompt RPC: queued, no-running-turn,
/// turn-ending, or rejected.
/// </summary>
public enum GrpcSubmitPromptOutcome {
  /// <summary>
  /// Zero is what an unset field decodes to, so a reply without an outcome reads as Unspecified,
  /// not as Queued.
  /// </summary>
  [pbr::OriginalName("SUBMIT_PROMPT_OUTCOME_UNSPECIFIED")] SubmitPromptOutcomeUnspecified = 0,
  [pbr::OriginalName("SUBMIT_PROMPT_OUTCOME_QUEUED")] SubmitPromptOutcomeQueued = 1,
  [pbr::OriginalName("SUBMIT_PROMPT_OUTCOME_NO_RUNNING_TURN")] SubmitPromptOutcomeNoRunningTurn = 2,
  /// <summary>
  /// This differs from NoRunningTurn in that a turn exists but is already finishing.
  /// </summary>
  [pbr::OriginalName("SUBMIT_PROMPT_OUTCOME_TURN_ENDING")] SubmitPromptOutcomeTurnEnding = 3,
  [pbr::OriginalName("SUBMIT_PROMPT_OUTCOME_REJECTED")] SubmitPromptOutcomeRejected = 4,
}

#endregion

}

#endregion Designer generated code
