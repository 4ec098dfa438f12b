namespace WelteLio.Shared.Models.Memory;

// The records Memory keeps, as its client hands them out (Services/Memory/IMemoryClient).

/// <summary>A user's line of conversation; a parallel one branches off another at a date.</summary>
public class Timeline
{
    public string Id { get; set; } = string.Empty;
    public string UserId { get; set; } = string.Empty;
    public string Name { get; set; } = string.Empty;
    public string Description { get; set; } = string.Empty;
    /// <summary>The timeline this one branched off, or null for a main one.</summary>
    public string? Origin { get; set; }
    public DateTime? OriginDate { get; set; }
    public DateTime CreatedAt { get; set; }
    public DateTime? LastActivity { get; set; }
}

/// <summary>One message of a timeline.</summary>
public class Message
{
    public string Id { get; set; } = string.Empty;
    public string? TimelineId { get; set; }
    public string UserId { get; set; } = string.Empty;
    /// <summary>The role that wrote it (user, assistant, system, tool).</summary>
    public string Type { get; set; } = string.Empty;
    public string Content { get; set; } = string.Empty;
    public string? SummarizedContent { get; set; }
    public int? TokensUsed { get; set; }
    public int Index { get; set; }
    public DateTime CreatedAt { get; set; }
    public string ContentHash { get; set; } = string.Empty;
}

/// <summary>A user as Memory knows them, by their identity provider's id.</summary>
public class User
{
    public string Id { get; set; } = string.Empty;
    public string IdentityProvider { get; set; } = string.Empty;
    public string IdentityProviderId { get; set; } = string.Empty;
    public string Name { get; set; } = string.Empty;
    public DateTime CreatedAt { get; set; }
}

/// <summary>A piece of text kept for later recall.</summary>
public class Snippet
{
    public string Id { get; set; } = string.Empty;
    public string Content { get; set; } = string.Empty;
    public DateTime CreatedAt { get; set; }
}

/// <summary>What a tool call of a message returned.</summary>
public class ToolResult
{
    public string Id { get; set; } = string.Empty;
    public string? MessageId { get; set; }
    public string ToolName { get; set; } = string.Empty;
    public string Input { get; set; } = string.Empty;
    public string Output { get; set; } = string.Empty;
    public bool IsSuccess { get; set; }
    public string? ToolCallId { get; set; }
    public DateTime CreatedAt { get; set; }
}

/// <summary>One step of the model's reasoning on a message.</summary>
public class Reasoning
{
    public string Id { get; set; } = string.Empty;
    public string? MessageId { get; set; }
    public int Index { get; set; }
    public string Content { get; set; } = string.Empty;
    public DateTime CreatedAt { get; set; }
}

/// <summary>What Memory holds about a user as background for a conversation.</summary>
public class Context
{
    public string Id { get; set; } = string.Empty;
    public string? UserId { get; set; }
    public string Content { get; set; } = string.Empty;
    public DateTime CreatedAt { get; set; }
}
