/*
 * Splits a query string of the form "prefix?key=val&key=val" into the text before '?' and its
 * key/value pairs. The three Parse overloads each delegate to the next, so all of them share one
 * parser. ParseSimplyToken splits the same way but on a caller-chosen separator, without pairing.
 */
using System;
using System.Collections.Generic;

/// <summary>
///  Path?key1=val1&key2=val2&key3=val3&....
/// </summary>
public static class UriQuery
{
    public static Dictionary<string, string> Parse(string queryText)
    {
        Dictionary<string, string> result = new Dictionary<string, string>();
        // The text before '?' that the inner call returns is discarded here, so only the pairs
        // reach the caller.
        Parse(queryText, ref result);
        return result;
    }

    public static string Parse(string queryText, ref Dictionary<string, string> outResult)
    {
        int count;
        return Parse(queryText, out count, ref outResult);
    }

    public static string Parse(string queryText, out int count, ref Dictionary<string, string> outResult)
    {
        // Text with neither '&' nor '=' leaves outResult untouched and reports zero pairs.
        if (-1 == queryText.IndexOf('&') && -1 == queryText.IndexOf('='))
        {
            count = 0;
            return null;
        }
        string anotherText = null;
        string path;
        // For "page?a=1" this gives prefix "page" and path "a=1"; any text after a second '?' is
        // ignored.
        string[] token = queryText.Split('?');
        if (1 < token.Length)
        {
            anotherText = token[0];
            path = token[1];
        }
        else
        {
            path = token[0];
        }

        token = path.Split('&');
        count = token.Length;
        string[] pair;
        for (int i=0; i<count; ++i)
        {
            pair = token[i].Split('=');
            // A quoted key or value loses its first and last characters, so "\"a\"" becomes "a".
            if (pair[0][0] == '"')
            {
                pair[0] = pair[0].Substring(1, pair[0].Length - 2);
            }
            if (pair[1][0] == '"')
            {
                pair[1] = pair[1].Substring(1, pair[1].Length - 2);
            }
            // Dictionary.Add throws ArgumentException on a key already present, including keys
            // from earlier calls that shared outResult.
            outResult.Add(pair[0], pair[1]);
        }

        return anotherText;
    }

    /// <returns>
    ///  "str1 + anotherText + str#" --> [0]str1, ... [#]str#
    /// </returns>
    public static int ParseSimplyToken(string queryText, out string anotherText, out string[] outResult, char tok)
    {
        anotherText = null;

        string path;
        string[] token = queryText.Split('?');
        if (1 < token.Length)
        {
            anotherText = token[0];
            path = token[1];
        }
        else
        {
            path = token[0];
        }

        // For "p?a,b" with tok ',' this yields prefix "p" and ["a","b"], and returns 2.
        outResult = path.Split(tok);
        return outResult.Length;
    }
}
