/*
 * Reads a parsed value by symbol type: each call builds a fresh TSymbol just for its Name and
 * looks the value up by that name, so TSymbol needs a parameterless constructor.
 */
using System;
using System.CommandLine;

namespace WelteLio.CLI.Extensions;

public static class ParseResultExtensions
{
    public static TValue GetRequiredValue<TValue, TSymbol>(this ParseResult parseResult)
        where TSymbol : Symbol
    {
        var symbol = Activator.CreateInstance<TSymbol>();
        return parseResult.GetRequiredValue<TValue>(symbol.Name);
    }

    public static TValue GetValue<TValue, TSymbol>(this ParseResult parseResult)
        where TSymbol : Symbol
    {
        var symbol = Activator.CreateInstance<TSymbol>();
        return parseResult.GetValue<TValue>(symbol.Name);
    }
}
