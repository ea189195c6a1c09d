/*
 * Keeps a table of records keyed by string, each with an integer version and an extra text, and
 * reads and writes it as text: two header lines "ver:<n>" and "os:<text>", then one
 * "key,version,extra" line per record. Open must run before any lookup or change, because the
 * table is null until then. Close sets it back to null. Compare checks a key and version against
 * this table and an optional second map, and encodes the outcome as flag bits in a CompareData.
 * SelectWithCompData turns those bits into the record to keep, and Set chains both steps to add or
 * replace the entry.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.IO;
using UnityEngine;

public class VersionMap
    : ICloneable
{
    /// <summary>
    /// TagInt and TagRef are not part of the text line and are not carried over by the copy
    /// constructor.
    /// </summary>
    public class Info
    {
        public Info(string key, int version, string extra)
        {
            Key = key;
            Version = version;
            Extra = extra;
        }

        public Info(Info rhs)
        {
            Key = rhs.Key;
            Version = rhs.Version;
            Extra = rhs.Extra;
        }

        public string Key { get; private set; }
        public int Version { get; set; }
        public string Extra { get; set; }
        public int TagInt { get; set; }
        public object TagRef { get; set; }

        /// <summary>
        /// "a,3,x,y" yields Key "a", Version 3, Extra "x", and the rest of the line is dropped.
        /// Fewer than three fields or a non-numeric version returns null instead of throwing.
        /// </summary>
        public static Info Read(string line)
        {
            try
            {
                string[] meta = line.Split(',');
                return new Info(meta[0], int.Parse(meta[1]), meta[2]);
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// The shared builder is cleared first, so Key "a", Version 3, Extra "x" writes exactly
        /// "a,3,x".
        /// </summary>
        public bool Write(TextWriter writer, StringBuilder SB)
        {
            try
            {
                SB.Length = 0;
                string data = SB.Append(Key).Append(',').Append(Version).Append(',').Append(Extra).ToString();
                writer.WriteLine(data);
            }
            catch (Exception e)
            {
                UnityEngine.Debug.LogWarning(e);
                return false;
            }
            return true;
        }
    }

    //---

    public class CompareData
    {
        /// <summary>
        /// Holds the bitwise OR of one SELECT flag and one COMP flag, or COMP_FLAG_SELECT_SELF
        /// alone.
        /// </summary>
        public int Flag;
        public int Version;
        public Info Info;
        public Info Info3rd;

        public CompareData()
        { }

        /// <summary>
        /// Resetting to COMP_FLAG_NONE marks the data as unused, and SelectWithCompData throws on
        /// it.
        /// </summary>
        public void Clear()
        {
            Flag = COMP_FLAG_NONE;
            Version = 0;
            Info = Info3rd = null;
        }

        public bool IsCleared
        {
            get { return COMP_FLAG_NONE == Flag; }
        }
    }

    public int HeaderVersion;

    //---

    public const string STR_HEAD_VER = "ver:";
    public const string STR_HEAD_OS = "os:";

    /// <summary>
    /// The flags are distinct powers of two so they can be combined with | and tested with &amp;.
    /// The SELECT bits name the source of the record, and the COMP bits describe this map's current
    /// entry.
    /// </summary>
    public const int COMP_FLAG_NONE = 0;
    public const int COMP_FLAG_SELECT_NEW = 1;
    public const int COMP_FLAG_SELECT_3RD = 2;
    public const int COMP_FLAG_SELECT_NEW_AND_3RD = 4; // 選ばれたならば自分のデータ vs 3rdのデータ?どちらを選ぶかは Selectで指定(isPriority3rd)
    public const int COMP_FLAG_SELECT_SELF = 8;
    public const int COMP_FLAG_COMP_NEW = 16;
    public const int COMP_FLAG_COMP_UP  = 32;
    public const int COMP_FLAG_COMP_EQUAL = 64; // 同一

    /// <summary>
    /// Stays null until Open, so every member except IsOpened and Clone fails on an unopened map.
    /// </summary>
    protected Dictionary<string, Info> Map;
    /// <summary>
    /// Every Info.Write call made through this map reuses this one buffer.
    /// </summary>
    public StringBuilder SB = new StringBuilder(1024);

    public string HeaderOS = string.Empty;

    public VersionMap()
    {}

    public bool IsOpened {
        get { return (null != Map); }
    }

    public void Open(int headerVersion, string headerOS, int capacity)
    {
        HeaderVersion = headerVersion;
        HeaderOS = headerOS;
        // Any table already held is replaced by an empty one; capacity is only an initial size.
        Map = new Dictionary<string, Info>(capacity);
    }

    public void Close()
    {
        Map = null;
    }

    public void SetEmpty()
    {
        Map.Clear();
    }

    public Info this[string key]
    {
        // A missing key throws KeyNotFoundException, whereas Find returns null.
        get { return Map[key]; }
    }

    public int Count {
        get { return Map.Count; }
    }

    public Info Find(string key)
    {
        Info info;
        if (Map.TryGetValue(key, out info))
        {
            return info;
        }
        return null;
    }

    public IEnumerator<Info> GetEnumerator()
    {
        // Lets WriteAll and Clone iterate this map with foreach; the order is whatever the
        // dictionary yields.
        return Map.Values.GetEnumerator();
    }

    public void Add(Info info)
    {
        Map.Add(info.Key, info);
    }

    public void Remove(string key)
    {
        Map.Remove(key);
    }

    public void Update(Info info)
    {
        // Removing first makes this a replace that also works when the key is absent.
        Remove(info.Key);
        Add(info);
    }

    public bool ReadHeader(TextReader reader)
    {
        string ver = string.Empty;
        string os = string.Empty;
        try
        {
            ver = reader.ReadLine();
            os = reader.ReadLine();
        }
        catch (Exception e)
        {
            UnityEngine.Debug.LogWarning(e);
            return false;
        }

        // Both lines must start with their prefix; "ver:5" and "os:ios" set 5 and "ios".
        if (0 == ver.IndexOf(STR_HEAD_VER) && 0 == os.IndexOf(STR_HEAD_OS))
        {
            HeaderVersion = int.Parse(ver.Substring(STR_HEAD_VER.Length));
            HeaderOS = os.Substring(STR_HEAD_OS.Length);
            return true;
        }
        return false;
    }

    public void Read(TextReader reader, bool isOverwrite)
    {
        Info info = null;

        string all = reader.ReadToEnd();
        // "\r\n" is listed first so a Windows line break splits once; the empty pieces left by
        // blank lines are dropped.
        string[] sep = { "\r\n", "\n", "\r"};
        string[] lines = all.Split(sep, StringSplitOptions.RemoveEmptyEntries);

        for (int i=0, max=lines.Length; i<max; ++i)
        {
            // Lines that do not parse are skipped. A header line like "ver:5" has no comma, so it
            // is skipped too.
            if (null != (info = Info.Read(lines[i])))
            {
                try
                {
                    if (Map.ContainsKey(info.Key))
                    {
                        // An existing key keeps its old record unless isOverwrite is set.
                        if(isOverwrite)
                            Map[info.Key] = info;
                    }
                    else Map.Add(info.Key, info);
                }
                catch (Exception e)
                {
                    Debug.LogWarning(e);
                }
            }
        }
    }

    public bool WriteHeader(TextWriter writer)
    {
        try
        {
            writer.WriteLine(STR_HEAD_VER+HeaderVersion.ToString());
            writer.WriteLine(STR_HEAD_OS+HeaderOS);
        }
        catch (Exception e)
        {
            UnityEngine.Debug.LogWarning(e);
            return false;
        }
        return true;
    }

    public delegate bool WriteChecker(Info info);

    public bool WriteAll(TextWriter writer, WriteChecker checker)
    {
        foreach (Info info in this)
        {
            // A null checker writes every record, and a false result skips only that record.
            if (null != checker && !checker(info))
            {}
            else if (!info.Write(writer, SB))
            {
                // Writing stops at the first failure; lines already written stay in the writer.
                return false;
            }
        }
        return true;
    }

    public bool Write(string key, TextWriter writer)
    {
        Info info = Find(key);
        if (null == info)
            return false;

        if (!info.Write(writer, SB))
            return false;

        return true;
    }

    public void Compare(CompareData compData, string key, int version, VersionMap vmap3rd)
    {
        compData.Clear();

        // The incoming version is chosen unless the second map holds the key at an equal or higher
        // version.
        int compFlag = COMP_FLAG_SELECT_NEW;
        int versionSel = version;
        if (null != vmap3rd)
        {
            if (null != (compData.Info3rd = vmap3rd.Find(key)))
            {
                if (version <= compData.Info3rd.Version)
                {
                    if(version < compData.Info3rd.Version)
                        compFlag = COMP_FLAG_SELECT_3RD;
                    else
                        compFlag = COMP_FLAG_SELECT_NEW_AND_3RD;
                    versionSel = compData.Info3rd.Version;
                }
            }
        }

        // Example: version 5, second map 7, this map 6 gives SELECT_3RD|COMP_UP (34) with Version
        // 7. If this map held 9 instead, the result would be SELECT_SELF with Version 9.
        if (null == (compData.Info = Find(key)))
        {
            compData.Version = versionSel;
            compData.Flag = compFlag | COMP_FLAG_COMP_NEW;
        }
        else if (compData.Info.Version <= versionSel)
        {
            if (compData.Info.Version < versionSel)
            {
                compData.Flag = compFlag | COMP_FLAG_COMP_UP;
            }
            else
            {
                compData.Flag = compFlag | COMP_FLAG_COMP_EQUAL;
            }
            compData.Version = versionSel;
        }
        else
        {
            // Dropping the COMP bits here means Set leaves the table unchanged for this case.
            compData.Flag = COMP_FLAG_SELECT_SELF;
            compData.Version = compData.Info.Version;
        }
    }

    /// <summary>
    /// Bits are tested in declaration order. The existing entry for SELECT_SELF is returned as is,
    /// whatever isCopy says.
    /// </summary>
    public static Info SelectWithCompData(CompareData compData, string key, int version, string extra, bool isPriority3rd, bool isCopy)
    {
        if (compData.IsCleared)
        {
            throw new Exception("VersionMap.SelectWithCompData: compData is cleared ! ! !");
        }
        else if (0 != (COMP_FLAG_SELECT_NEW&compData.Flag))
        {
            return new Info(key, version, extra);
        }
        else if (0 != (COMP_FLAG_SELECT_3RD&compData.Flag))
        {
            return isCopy ? new Info(compData.Info3rd) : compData.Info3rd;
        }
        else if (0 != (COMP_FLAG_SELECT_NEW_AND_3RD&compData.Flag))
        {
            return (isPriority3rd) ? (isCopy ? new Info(compData.Info3rd) : compData.Info3rd) : new Info(key, version, extra);
        }
        else if (0 != (COMP_FLAG_SELECT_SELF&compData.Flag))
        {
            return compData.Info;
        }
        throw new Exception("VersionMap.SelectWithCompData: internal error ! ! !");
    }

    public void Set(CompareData compData, out Info infoBefore, out Info infoAfter, string key, int version, string extra,
        VersionMap vmap3rd, bool isPriority3rd, bool ifEqualThenForceSet)
    {
        // Set passes isCopy true, so a record taken from the second map is never shared between
        // the two tables.
        Compare(compData, key, version, vmap3rd);
        // Null when the key was not yet present.
        infoBefore = compData.Info;

        infoAfter = SelectWithCompData(compData, key, version, extra, isPriority3rd, true);

        if (0 != (COMP_FLAG_COMP_NEW & compData.Flag))
        {
            Add(infoAfter);
        }
        else if (0 != (COMP_FLAG_COMP_UP & compData.Flag))
        {
            Update(infoAfter);
        }
        else if (0 != (COMP_FLAG_COMP_EQUAL & compData.Flag))
        {
            // With an equal version the entry is rewritten only on request, which lets a different
            // extra replace the stored one.
            if (ifEqualThenForceSet)
            {
                Update(infoAfter);
            }
        }
    }

    public object Clone()
    {
        // An unopened map clones to an unopened map. The clone gets its own StringBuilder, and
        // each record is copied without its tags.
        var cln = new VersionMap();

        if (IsOpened)
        {
            cln.Open(HeaderVersion, HeaderOS, Count);

            foreach (Info info in this)
            {
                cln.Add(new Info(info));
            }
        }

        return cln;
    }
}
