/*
 * Sorts a user-agent string into crawler or browser by splitting it into parenthesised sections,
 * the semicolon-ended shards inside them, and name/number version tokens. Parse drives the work:
 * the static regexes give it matches, and the helper predicates and ordering functions decide
 * which shard or token it picks. Crawler detection runs first and returns early. Platform, mobile
 * model and browser token then come from the first parenthesised section that holds a semicolon.
 * Parse returns null when a piece it needs cannot be found.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Linq;

namespace ZalnoLia
{
    public class BrowserParser
    {
        /// <summary>
        /// SysRegex takes each shortest parenthesised group. SysOptRegex splits a group into shards
        /// that end in ';', so callers append one. ParamRegex takes name/digit tokens that end in a
        /// space.
        /// </summary>
        public static readonly Regex SysRegex = new Regex(@"\(.+?\)", RegexOptions.Compiled | RegexOptions.IgnoreCase);
        public static readonly Regex SysOptRegex = new Regex(@"[\+\w].*?;", RegexOptions.Compiled | RegexOptions.IgnoreCase);
        public static readonly Regex ParamRegex = new Regex(@"\w+/\d.*? ", RegexOptions.Compiled | RegexOptions.IgnoreCase);
        /// <summary>
        /// Ranks platform shards by prefix, and the lowest score wins. With shards "Linux;" and
        /// "Android 13;", Android scores 2 against 3 and becomes the platform. Anything not listed
        /// scores 4, and the stable OrderBy keeps such shards in their first order.
        /// </summary>
        public static int GetPfOrderNumber(Match match)
        {
            string str = match.Value.ToLower();
            if (str.StartsWith("ip"))
                return 0;
            if(str.StartsWith("mac"))
                return 1;
            if(str.StartsWith("and"))
                return 2;
            if(str.StartsWith("lin"))
                return 3;
            return 4;
        }
        /// <summary>
        /// A section counts as mobile when any shard begins with one of the listed system names.
        /// The string overload below only looks for "mobile" anywhere in the agent.
        /// </summary>
        public static bool IsMoble(IEnumerable<Match> matches)
        {
            return matches.Any(x => {
                string str = x.Value.ToLower();
                return
                    str.StartsWith("android") ||
                    str.StartsWith("harmonyos") ||
                    str.StartsWith("iphone") ;
            });
        } 
        public static bool IsMoble(string ua)
        {
            return ua.ToLower().Contains("mobile");
        }
        /// <summary>
        /// Drops shards that cannot be a device model, so the last shard left in a mobile section
        /// is taken as the model.
        /// </summary>
        public static bool MobileNameFilter(Match x)
        {
            string s =x.Value.ToLower();
            return 
                !s.StartsWith("wv") &&
                !s.StartsWith("hmscore") &&
                !s.StartsWith("rv:") &&
                !s.Contains(" like ");
        }
        /// <summary>
        /// A shard starting with "compatible" or "+" counts as a crawler sign, as does any shard
        /// with spider or bot anywhere in it.
        /// </summary>
        public static bool IsSpider(IEnumerable<Match> matches)
        {
            return matches.Any(x => {
                string str = x.Value.ToLower();
                return
                   str.StartsWith("compatible") ||
                   str.StartsWith("+")||
                   str.Contains("spider")||
                   str.Contains("bot");
            });
        }
        public static bool IsSpider(string ua)
        {
            string s = ua.ToLower();
            return s.Contains("spider") || s.Contains("bot");
        }
        public static bool SpiderNameFilter(Match x)
        {
            string s = x.Value.ToLower();
            return !s.StartsWith("compatible") && !s.StartsWith("+")&& !s.StartsWith("http");
        }
        /// <summary>
        /// When the crawler name is chosen, a real name/version shard (score 0) is preferred over
        /// everything else (score 100).
        /// </summary>
        public static int GetSpiderOrderNumber(Match x)
        {
            string s = x.Value.ToLower();
            if (!s.StartsWith("compatible") && !s.StartsWith("+") && !s.StartsWith("http") && s.Contains('/'))
                return 0;
            return 100;
        }

        /// <summary>
        /// Scores the token name before the '/', which ParamRegex guarantees is present. Lower
        /// wins, and any name not listed scores 1, so it beats Chrome. For Mozilla/5.0,
        /// AppleWebKit/537.36, Chrome/120.0 and Safari/537.36 the result is Chrome/120.0.
        /// </summary>
        public static int GetBtOrderNumber(Match match)
        {
            var str = match.Value.ToLower();
            str = str.Substring(0, str.IndexOf('/'));
            switch (str)
            {
                case "chrome":
                    return 100;
                case "safari":
                    return 120;
                case "applewebkit":
                    return 200;
                case "version":
                    return 300;
                case "mobile":
                    return 400;
                case "mozilla":
                    return 900;
                default:
                    return 1;
            }
        }
        public static GarririxBrowser? Parse(string useragent)
        {
           
            MatchCollection systemMatches =  SysRegex.Matches(useragent);
            if (systemMatches.Count < 1)
                return null;
            Match systemMatch = null;
            foreach(Match su in systemMatches)
            {
               
                // The parentheses are removed and a ';' is appended so the last shard also matches
                // SysOptRegex. For example, "(compatible; ExampleBot/2.1)" gives "compatible;" and
                // "ExampleBot/2.1;".
                var sushards = SysOptRegex.Matches(su.Value.Trim('(').Trim(')') + ";");
                if (IsSpider(sushards))
                {
                  
                    // The filter drops "compatible" and URL shards, and the ordering puts a
                    // name/version shard first, giving "ExampleBot/2.1". If no shard survives, the
                    // whole agent minus this section becomes the name.
                    var botname = sushards.Where(x => SpiderNameFilter(x))
                        .OrderBy(x => GetSpiderOrderNumber(x))
                        .FirstOrDefault()?.Value ?? useragent.Replace(su.Value,"");
                    return new GarririxBrowser
                    {
                        isSpider = true,
                        RobotName = botname.TrimEnd(';')
                    };
                }
                else if(systemMatch == null && su.Value.Contains(';'))
                {
                    // Only the first section that contains a ';' is kept as the system section.
                    // Later sections such as "(KHTML, like Gecko)" are ignored.
                    systemMatch = su;
                }
            }
            // Catches crawlers whose name sits outside any parentheses. In that case the whole
            // agent string becomes the name.
            if (IsSpider(useragent))
                return new GarririxBrowser
                {
                    isSpider = true,
                    RobotName = useragent
                };
            if (systemMatch == null)
                return null;
            
            var sysmatches =SysOptRegex.Matches(systemMatch.Value.Trim('(').Trim(')') + ";");
            if (sysmatches.Count() < 1)
                return null;
            var pf = sysmatches.OrderBy(p=>GetPfOrderNumber(p)).First().Value.TrimEnd(';');
          
         
            // When a shard names a mobile system, the model is the last shard that passes
            // MobileNameFilter, e.g. "Model X" from "Linux; Android 13; Model X". A plain "mobile"
            // in the agent gives "UnKnown". Otherwise the value stays null.
            var ismoble = IsMoble(sysmatches) ? 
                sysmatches.LastOrDefault(x=>MobileNameFilter(x))?.Value.TrimEnd(';') ?? "UnKnown"
                : IsMoble(useragent)? "UnKnown":null;
            
            // A space is appended so the last token, which ParamRegex needs to end in a space, is
            // found too.
            var parammatches = ParamRegex.Matches(useragent+" ");
            if (parammatches.Count() < 1)
                return null;
            var f = parammatches.OrderBy(x => GetBtOrderNumber(x)).First().Value.Trim();
            return new GarririxBrowser
            {
                isSpider = false,
                BrowserType = f,
                MobileModel = ismoble,
                Platform = pf
            };
        }
    }

}
