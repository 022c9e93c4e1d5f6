/*
 * Static text helpers: random alphanumeric strings, display strings for money, member level,
 * offline time and file size, keyword splitting on a shared punctuation set and on case changes,
 * and label extraction from titles. GetLabels1, GetLabels2 and GetLastLabel take the title by ref
 * and cut each label out of it, leaving the bare name, which JoinLabels with LabelFormat can
 * rebuild. The word splitter finds case switches through IndexOfChar, and the character tests
 * compare against ASCII ranges only.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace ZalnoLia
{
    public static class StringTool
    {
        public static readonly string MailRegexMark = @"^\w(\w+)@(\w+)\.([A-Za-z]{2,3})(\.?)([A-Za-z]{0,2})$";

        /// <summary>
        /// Split treats this string as a set of separator characters, so repeated characters do no
        /// harm.
        /// </summary>
        public static readonly string CommonBrokenSymbols = " ,.'‘“\"，。；;、/\\?？、~~!@&#$*++--_—|";
        /// <summary>
        /// [a][b][c][d][e][f]Name gives groups a to f, then Name as the seventh group.
        /// </summary>
        public static readonly Regex GameNameRegex = new Regex(@"\[(.*?)\]\[(.*?)\]\[(.*?)\]\[(.*?)\]\[(.*?)\]\[(.*?)\](.*)", RegexOptions.Compiled | RegexOptions.IgnoreCase);

        /// <summary>
        /// Lazy, so [HD][Sub] gives two matches, not one spanning both.
        /// </summary>
        public static readonly Regex Label1Regex = new Regex(@"\[.*?\]", RegexOptions.Compiled | RegexOptions.IgnoreCase);
        /// <summary>
        /// Anchored and lazy: in Studio - Series - Title it matches only Studio -.
        /// </summary>
        public static readonly Regex Label2Regex = new Regex(@"^.+? -", RegexOptions.Compiled | RegexOptions.IgnoreCase);
        public static readonly Regex Label3Regex = new Regex(@"\(.+?\)", RegexOptions.Compiled | RegexOptions.IgnoreCase);


        /// <summary>
        /// 获取随机字符串
        /// </summary>
        /// <param name="len"></param>
        /// <returns></returns>
        public static string GetRandString(int len)
        {
            Random rd = new Random();
            // A len of 0 gives an empty string; a negative len makes the allocation throw.
            var arry = new char[len];
            for (int i = 0; i < len; i++)
            {
                arry[i] = (char)rd.NextRandChar();
            }
            return new string(arry);
        }

        /// <summary>
        /// 转货币字符串
        /// </summary>
        /// <param name="money"></param>
        /// <returns></returns>
        public static string ToMoneyString(this double money)
        {
            // Math.Round defaults to midpoint-to-even, and 0.## drops trailing zeros: 12.5 gives
            // 12.5元, 3.0 gives 3元.
            return $"{Math.Round(money, 2):0.##}元";
        }

        /// <summary>
        /// 转货币字符串
        /// </summary>
        /// <param name="money"></param>
        /// <returns></returns>
        public static string ToMoneyString(this int money)
        {
            // The int counts hundredths: 1250 becomes 12.5 and prints 12.5元; dividing by 100.0
            // keeps the fraction that integer division would drop.
            return ToMoneyString(money / 100.0);
        }

        /// <summary>
        /// 定义一个比较
        /// </summary>
        public class LabelCpm : IEqualityComparer<string>
        {
            /// <summary>
            /// Both arguments must be non-null, since ToLower is called on each.
            /// </summary>
            public bool Equals(string x, string y)
            {
                return string.Equals(x.ToLower(), y.ToLower());
            }
            /// <summary>
            /// Hashing the lowercased text gives ABC and abc, which Equals treats as equal, the
            /// same hash, as HashSet and Distinct require.
            /// </summary>
            public int GetHashCode(string obj)
            {
                return obj.ToLower().GetHashCode();
            }
        }

        /// <summary>
        /// 随机获得一个字符0-9 a-z A-Z
        /// </summary>
        /// <param name="rd"></param>
        /// <returns></returns>
        public static int NextRandChar(this Random rd)
        {
            rd = rd ?? new Random();
            // Each character class has chance 1/3, so a given digit comes up with chance 1/30 but
            // a given letter only 1/78.
            int i = rd.Next(0, 3);
            switch (i)
            {
                // Upper bounds are exclusive: 48-57, 97-122 and 65-90 are the codes of 0-9, a-z
                // and A-Z.
                case 0: return rd.Next(48, 58);
                case 1: return rd.Next(97, 123);
                default: return rd.Next(65, 91);
            }
        }

        /// <summary>
        /// 将侮辱性词汇分割
        /// </summary>
        /// <param name="kw"></param>
        /// <returns></returns>
        public static string[] SplitKeyword(this string kw)
        {
            // Null gives an empty array, and runs of separators leave no empty entries:
            // foo,,bar。baz gives foo, bar and baz.
            return kw?.Split(CommonBrokenSymbols.ToArray(), StringSplitOptions.RemoveEmptyEntries) ?? new string[0];
        }

        /// <summary>
        /// 根据单词大小写首字母分割
        /// </summary>
        /// <param name="kw"></param>
        public static string[] SplitCaseWord(this string kw, int take = -1)
        {
            var ipt = string.IsNullOrWhiteSpace(kw) ? new string[0] : kw.Split(CommonBrokenSymbols.ToArray(), StringSplitOptions.RemoveEmptyEntries);
            var wds = new List<string>();
            foreach (var s in ipt)
            {
                SplitCaseWord(s, wds);
            }
            // A negative take means all words and 0 means none: HelloWorld foo with take -1 gives
            // Hello, World and foo.
            take = take < 0 ? wds.Count : take;
            return wds.Take(take).ToArray();
        }

        /// <summary>
        /// 根据单词大小写首字母分割
        /// </summary>
        /// <param name="wd"></param>
        public static void SplitCaseWord(this string wd, List<string> lst)
        {
            if (wd.Length < 1)
            {
                return;
            }
            //记录第一个字母是否为大写
            bool isUp = wd[0] < 'a';
            // st is where the current word starts; anything below 'a', digits included, counts as
            // upper case here.
            var st = 0;
            var ind = 0;
            while (true)
            {
                //获取大小写切换区域
                ind = wd.IndexOfChar(c => isUp ^ c < 'a', ind);
                if (ind < 0)
                {
                    lst.Add(wd.Substring(st));
                    break;
                }
                // Only a switch from lower to upper case starts a new word.
                if (!isUp)
                {
                    lst.Add(wd.Substring(st, ind - st));
                    st = ind;
                }
                // The next search looks for the opposite class, so it never finds ind again and
                // the loop always moves forward. fooBar gives foo and Bar; ABCdef stays whole;
                // abc123 gives abc and 123.
                isUp = !isUp;
            }
        }

        /// <summary>
        /// 获取等级描述
        /// </summary>
        /// <param name="level"></param>
        /// <returns></returns>
        public static string GetLevelStr(this int level)
        {
            // The number after V counts from 1 within each tier: 95 gives 高级管理V6, 0 gives 普通会员V1,
            // and -3 gives 普通会员V-2.
            if (level >= 100) return "站长";
            if (level >= 90) return "高级管理V" + (level - 89);
            if (level >= 80) return "普通管理V" + (level - 79);
            if (level >= 40) return "高级Vip会员V" + (level - 39);
            if (level >= 20) return "Vip会员V" + (level - 19);
            return "普通会员V" + (level + 1);
        }

        /// <summary>
        ///  多长时间离线的说明
        /// </summary>
        /// <param name="dt"></param>
        /// <returns></returns>
        public static string GetOffStr(this DateTime? dt)
        {
            if (dt == null)
            {
                return "未知";
            }
            // Measured against local DateTime.Now; a dt in the future gives a negative span, which
            // reads as online.
            var tspan = DateTime.Now - dt.Value;
            if (tspan.TotalMinutes < 30) return "在线";
            if (tspan.TotalHours < 1) return "刚刚离线";
            // Hours is the hours component, which equals whole hours under a day: 5h40m gives
            // 离线5个小时.
            if (tspan.TotalHours < 24) return $"离线{tspan.Hours}个小时";
            if (tspan.TotalDays < 30) return $"离线{tspan.Days}天";
            // Months and years are 30- and 365-day blocks: 95 days gives 3个月, 800 days gives 2年.
            if (tspan.TotalDays < 365) return $"离线{(int)(tspan.TotalDays / 30)}个月";
            return $"离线{(int)(tspan.TotalDays / 365)}年";
        }

        /// <summary>
        /// 文件大小显示字符串
        /// </summary>
        /// <param name="sz"></param>
        /// <returns></returns>
        public static string GetFileSizeStr(this long? sz)
        {
            if (sz == null)
            {
                return "未知";
            }
            // The sign is kept apart so the thresholds apply to the magnitude; Math.Abs throws for
            // long.MinValue.
            string st = sz < 0 ? "-" : "";
            var sv = Math.Abs(sz.Value);
            // Units step by 1000, and 0.## keeps at most two places: 1536 gives 1.54KB, -2500000
            // gives -2.5MB.
            if (sv < 1000)
            {
                return $"{st}{sv}B";
            }
            if (sv < 1000000)
            {
                return $"{st}{(sv / 1000.0f):0.##}KB";
            }
            if (sv < 1000000000)
            {
                return $"{st}{(sv / 1000000.0f):0.##}MB";
            }
            if (sv < 1000000000000)
            {
                return $"{st}{(sv / 1000000000.0f):0.##}GB";
            }
            return $"{st}{(sv / 1000000000000.0f):0.##}TB";
        }

        /// <summary>
        /// 获取[xxx][xxx]格式的标签
        /// </summary>
        /// <param name="src"></param>
        /// <returns></returns>
        public static string[] GetLabels1(ref string src)
        {
            // Each match is cut from src, which is trimmed after every cut: [HD][Sub] Title
            // returns HD and Sub and leaves Title.
            var lst = new List<string>();
            for (int ind = 0; ind >= 0 && ind < src.Length;)
            {
                var m = Label1Regex.Match(src, ind);
                if (m == null || !m.Success)
                {
                    break;
                }
                src = src.Remove(m.Index, m.Length).Trim();
                // The search resumes where the removed match began, which is where the following
                // text now sits.
                ind = m.Index;
                // Blank labels such as [] are dropped but are still cut from src.
                var v = m.Value.Trim('[').Trim(']');
                if (!string.IsNullOrWhiteSpace(v))
                {
                    lst.Add(v);
                }
            }
            return lst.ToArray();
        }

        /// <summary>
        /// 获取 (xxx)格式的版本信息
        /// </summary>
        /// <param name="des"></param>
        /// <returns></returns>
        public static string GetLastVer(this string des)
        {
            // Null reads as empty; only the first parenthesized run is taken, so Game (v1.2)
            // (beta) gives v1.2.
            var m = Label3Regex.Match(des ?? "");
            if (!m.Success)
            {
                return "";
            }
            return m.Value.Trim('(').Trim(')');
        }

        /// <summary>
        /// 获取xxx - 格式的标签
        /// </summary>
        /// <param name="src"></param>
        /// <returns></returns>
        public static string[] GetLabels2(ref string src)
        {
            var lst = new List<string>();
            while (true)
            {
                // Each pass removes at least three characters from the front, so the loop ends:
                // Studio - Series - Title returns Studio and Series and leaves Title.
                var m = Label2Regex.Match(src, 0);
                if (m == null || !m.Success)
                {
                    break;
                }
                src = src.Remove(m.Index, m.Length).Trim();
                var v = m.Value.Trim().Trim('-').Trim();
                if (!string.IsNullOrWhiteSpace(v))
                {
                    lst.Add(v);
                }
            }
            return lst.ToArray();
        }

        /// <summary>
        /// 获取最后一个标签
        /// </summary>
        /// <param name="src"></param>
        public static string GetLastLabel(ref string src, string split = "-")
        {
            // Padding the separator with spaces keeps hyphenated words such as Spider-Man whole.
            split = " " + split + " ";
            var ind = src.LastIndexOf(split);
            // Text must come before the separator: A - B - C returns C and leaves A - B.
            if (ind > 0)
            {
                var val = src.Substring(ind + split.Length);
                src = src.Remove(ind).Trim();
                return val.Trim();
            }
            return string.Empty;
        }

        /// <summary>
        /// 获最后一个分隔符的后的当前内容,没有返回空
        /// </summary>
        /// <param name="src"></param>
        public static string SubStringFrom(this string src, string split = " - ")
        {
            // src stays unchanged and a separator at index 0 still counts: a - b - c gives c.
            var ind = src.LastIndexOf(split);
            if (ind >= 0)
            {
                return src.Substring(ind + split.Length).Trim();
            }
            return string.Empty;
        }

        /// <summary>
        /// 括号形式的标签
        /// </summary>
        /// <param name="lb"></param>
        /// <returns></returns>
        public static string LabelFormat(this string lb)
        {
            // Label1Regex finds this form, so GetLabels1 reads the label back if it holds no ].
            return $"[{lb}]";
        }

        /// <summary>
        /// 将标签与名称拼结
        /// </summary>
        /// <param name="name"></param>
        /// <param name="lbs"></param>
        /// <param name="format"></param>
        /// <param name="atleft"></param>
        /// <returns></returns>
        public static string JoinLabels(this string name, IEnumerable<string> lbs, Func<string, string> format, bool atleft = true)
        {
            // No separator is added; labels go before the name when atleft is set and after it
            // otherwise: Title with HD, Sub and LabelFormat gives [HD][Sub]Title.
            StringBuilder sb = new StringBuilder(atleft ? "" : name);
            foreach (var lb in lbs)
            {
                sb.Append(format(lb));
            }
            if (atleft) sb.Append(name);
            return sb.ToString();
        }

        /// <summary>
        /// 是否包含指定字符
        /// </summary>
        /// <param name="str"></param>
        /// <param name="regEx"></param>
        /// <returns></returns>
        public static bool HaveOtherChar(this string str, string regEx = @":*?<>|""'=")
        {
            // regEx is used as a plain set of characters, not as a pattern.
            return str.IndexOfAny(regEx.ToCharArray()) >= 0;
        }

        /// <summary>
        /// 是否包数字和其他
        /// </summary>
        /// <param name="str"></param>
        /// <param name="oters"></param>
        /// <returns></returns>
        public static bool HaveNumberOr(this string str, string oters = @".")
        {
            // 1.5 and v.2 give true; abc gives false.
            return str.Any(x => x.IsNumber()) || str.IndexOfAny(oters.ToCharArray()) >= 0;
        }

        /// <summary>
        /// Returns -1 when nothing matches or st is at or past the end.
        /// </summary>
        public static int IndexOfChar(this string str, Func<char, bool> func, int st = 0)
        {
            for (int i = st; i < str.Length; i++)
            {
                if (func(str[i]))
                {
                    return i;
                }
            }
            return -1;
        }
        /// <summary>
        /// 是否全部为数字
        /// </summary>
        /// <param name="s"></param>
        /// <returns></returns>
        public static bool IsAllNum(this string s)
        {
            // Null or empty gives false; only ASCII 0-9 count, so -1 and 1.5 fail.
            if (string.IsNullOrEmpty(s))
            {
                return false;
            }
            return s.All(c => c.IsNumber());
        }

        /// <summary>
        /// 是否为字母和数字
        /// </summary>
        /// <param name="c"></param>
        /// <returns></returns>
        public static bool IsCharOrNumberAnd(this char c, char[] oc)
        {
            // oc is consulted only when c is not an ASCII letter or digit.
            return (c <= 'z' && c >= 'a') || (c <= 'Z' && c >= 'A') || (c <= '9' && c >= '0') || oc.Contains(c);
        }
        /// <summary>
        /// 是否为字母和数字
        /// </summary>
        /// <param name="c"></param>
        /// <returns></returns>
        public static bool IsCharOrNumber(this char c)
        {
            return (c <= 'z' && c >= 'a') || (c <= 'Z' && c >= 'A') || (c <= '9' && c >= '0');
        }

        /// <summary>
        /// 是否为大小写英文
        /// </summary>
        /// <param name="c"></param>
        /// <returns></returns>
        public static bool IsAZChar(this char c)
        {
            return (c <= 'z' && c >= 'a') || (c <= 'Z' && c >= 'A');
        }

        /// <summary>
        /// 是否摔数字
        /// </summary>
        /// <param name="c"></param>
        /// <returns></returns>
        public static bool IsNumber(this char c)
        {
            // Narrower than char.IsDigit, which also accepts other Unicode decimal digits.
            return c <= '9' && c >= '0';
        }
    }

}
