/*
 * Kinds of token a JSON reader produces, from literals and numbers to structural delimiters. End
 * is the default zero value.
 */
namespace JsonFx.Json
{
    public enum JsonToken
    {
        End,
        Undefined,
        Null,
        False,
        True,
        NaN,
        PositiveInfinity,
        NegativeInfinity,
        Number,
        String,
        ArrayStart,
        ArrayEnd,
        ObjectStart,
        ObjectEnd,
        NameDelim,
        ValueDelim,
        UnquotedName
    }
}
