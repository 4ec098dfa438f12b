using System.IO;
using System.Text.RegularExpressions;
using YamlDotNet.RepresentationModel;

namespace WelteLio.CLI.Services;

/// <summary>
/// Reads and edits a module's configuration without flattening it: unknown keys and nested mappings are kept.
/// </summary>
public static class YamlConfigEditor
{
    /// <summary>
    /// Sets <paramref name="values"/>' keys — colon-separated paths, e.g. <c>http:internalEndpoint</c> — in the
    /// YAML <paramref name="yaml"/>, adding whatever of the path is missing. A blank <paramref name="yaml"/> is
    /// an empty configuration. Returns the document in YAML.
    /// </summary>
    public static string Set(string yaml, IReadOnlyDictionary<string, string> values)
    {
        // A blank input starts an empty mapping, so the first Set on an empty file still works.
        var stream = new YamlStream();
        if (!string.IsNullOrWhiteSpace(yaml))
        {
            stream.Load(new StringReader(yaml));
        }

        if (stream.Documents.Count == 0)
        {
            stream.Documents.Add(new YamlDocument(new YamlMappingNode()));
        }

        // Paths can only be set beneath a top-level mapping. A scalar or sequence root is
        // rejected.
        if (stream.Documents[0].RootNode is not YamlMappingNode root)
        {
            throw new InvalidDataException("The configuration's top level isn't a mapping.");
        }

        foreach (var (path, value) in values)
        {
            // For example, "http:internalEndpoint" walks http and then sets internalEndpoint.
            var keys = path.Split(':');
            var node = root;
            foreach (var key in keys[..^1])
            {
                // A missing key, or one holding a scalar or sequence, is replaced by a new empty
                // mapping.
                if (!node.Children.TryGetValue(new YamlScalarNode(key), out var child) || child is not YamlMappingNode mapping)
                {
                    mapping = new YamlMappingNode();
                    node.Children[new YamlScalarNode(key)] = mapping;
                }

                node = mapping;
            }

            // An existing value is overwritten. When two paths in the input are the same, the
            // later one wins.
            node.Children[new YamlScalarNode(keys[^1])] = new YamlScalarNode(value);
        }

        var output = new StringWriter();
        stream.Save(output, assignAnchors: false);
        // The "..." document end marker is removed, and the text always ends in exactly one
        // newline.
        return Regex.Replace(output.ToString(), @"^\.\.\.\r?$\n?", "", RegexOptions.Multiline).TrimEnd() + "\n";
    }

    /// <summary>
    /// The value of a colon-separated <paramref name="key"/> (e.g. <c>http:internalEndpoint</c>) in the YAML
    /// document <paramref name="yaml"/>, or null when it isn't there.
    /// </summary>
    public static string? Get(string yaml, string key)
    {
        return Find(yaml, key) is YamlScalarNode scalar ? scalar.Value : null;
    }

    /// <summary>
    /// Whether a colon-separated <paramref name="key"/> (e.g. <c>valkey:url</c>) is set in the YAML document
    /// <paramref name="yaml"/> — as a scalar or a non-empty sequence/mapping.
    /// </summary>
    public static bool Has(string yaml, string key)
    {
        // An empty scalar, sequence or mapping counts as not set.
        return Find(yaml, key) switch
        {
            YamlScalarNode scalar => !string.IsNullOrEmpty(scalar.Value),
            YamlSequenceNode sequence => sequence.Children.Count > 0,
            YamlMappingNode mapping => mapping.Children.Count > 0,
            _ => false
        };
    }

    private static YamlNode? Find(string yaml, string key)
    {
        var stream = new YamlStream();
        // Blank input has no keys, so the lookup returns null without parsing.
        if (string.IsNullOrWhiteSpace(yaml))
        {
            return null;
        }

        stream.Load(new StringReader(yaml));
        YamlNode? node = stream.Documents.Count > 0 ? stream.Documents[0].RootNode : null;
        foreach (var segment in key.Split(':'))
        {
            // A non-mapping node partway along the path ends the lookup with null.
            if (node is not YamlMappingNode mapping || !mapping.Children.TryGetValue(new YamlScalarNode(segment), out node))
            {
                return null;
            }
        }

        return node;
    }
}
