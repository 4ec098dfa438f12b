namespace WelteLio.Shared.Configuration;

/// <summary>
/// Exception raised when configuration loading or processing fails.
/// </summary>
public class ConfigurationException : Exception
{
    /// <summary>
    /// Thrown by GetRequiredValue, while Get&lt;T&gt; throws TalaryonConfigurationException, so
    /// callers catching one type miss the other.
    /// </summary>
    public ConfigurationException(string message)
        : base(message)
    {
    }
}
