#pragma warning disable 1591, 0612, 3021, 8981
#region Designer generated code

using pb = global::Google.Protobuf;
using pbc = global::Google.Protobuf.Collections;
using pbr = global::Google.Protobuf.Reflection;
using scg = global::System.Collections.Generic;

namespace WelteLio.Grpc {

#region Enums
/// <summary>
/// Per-step kind for proto surface. REASONING_STEP_TYPE_UNSPECIFIED is reserved for
/// absent values (proto3 enums always have a zero value; we name it explicitly so
/// SeqStudio can detect "kind unknown" rather than silently misclassify).
/// </summary>
public enum ReasoningStepType {
  /// <summary>
  /// Default zero value. SeqStudio MUST treat this as "no kind" rather than
  /// silently classifying as one of the known kinds.
  /// </summary>
  [pbr::OriginalName("REASONING_STEP_TYPE_UNSPECIFIED")] Unspecified = 0,
  /// <summary>
  /// Numbers 1 to 6 are fixed by the protobuf field values, so renumbering or reusing one would
  /// make older peers read a step as a different kind.
  /// </summary>
  [pbr::OriginalName("REASONING_STEP_TYPE_LLM_RESPONSE")] LlmResponse = 1,
  [pbr::OriginalName("REASONING_STEP_TYPE_TOOL_CALL")] ToolCall = 2,
  [pbr::OriginalName("REASONING_STEP_TYPE_TOOL_RESULT")] ToolResult = 3,
  /// <summary>
  /// This kind marks a turn paused for the user rather than ended; Complete and Error are the
  /// ending kinds.
  /// </summary>
  [pbr::OriginalName("REASONING_STEP_TYPE_AWAITING_USER_INPUT")] AwaitingUserInput = 4,
  /// <summary>
  /// An unknown number received from a newer peer is kept as the raw integer, so a switch over
  /// these cases needs a default branch.
  /// </summary>
  [pbr::OriginalName("REASONING_STEP_TYPE_ERROR")] Error = 5,
  [pbr::OriginalName("REASONING_STEP_TYPE_COMPLETE")] Complete = 6,
  // Step kind appearing on the recorded timeline when an additional user prompt
  // is injected mid-run.
  [pbr::OriginalName("REASONING_STEP_TYPE_PROMPT_ADDED")] PromptAdded = 7,
  // Step kind appearing periodically on a turn that
  // remains open while a SendMessage(worker) call waits for the worker
  // verb to return.
  [pbr::OriginalName("REASONING_STEP_TYPE_DELEGATE_PROGRESS")] DelegateProgress = 8,
  // Plan-progress step.
  [pbr::OriginalName("REASONING_STEP_TYPE_PLAN_PROGRESS")] PlanProgress = 9,
}

#endregion

}

#endregion Designer generated code
