using System;
using System.Linq;
using Xunit;

namespace ZalnoLia.Tests
{
    public class StringToolTests
    {
        [Fact]
        public void LabelsAreTakenFromTheNameAndJoinedBack()
        {
            // The empty pair [] gives no label, and the labels are cut out of the name, leaving
            // "Movie".
            string name = "[HD][] [CN]Movie";
            Assert.Equal(new[] { "HD", "CN" }, StringTool.GetLabels1(ref name));
            Assert.Equal("Movie", name);
            // GetLastLabel takes the part after the last " - " and leaves the rest in name;
            // GetLabels2 then splits that rest into leading labels and the final title.
            name = "Studio - Series - Title - Part 2";
            Assert.Equal("Part 2", StringTool.GetLastLabel(ref name));
            Assert.Equal("Title", "Studio - Series - Title".SubStringFrom());
            Assert.Equal(new[] { "Studio", "Series" }, StringTool.GetLabels2(ref name));
            Assert.Equal("Title", name);
            // Only the last parenthesised part counts; a name without one gives an empty string.
            Assert.Equal("v1.2", "Tool (v1.2) (beta)".GetLastVer());
            Assert.Equal(string.Empty, "Tool".GetLastVer());
            Assert.Equal("[a][b]x", "x".JoinLabels(new[] { "a", "b" }, StringTool.LabelFormat));
            // With false, the labels go after the text instead of before it.
            Assert.Equal("x[a]", "x".JoinLabels(new[] { "a" }, StringTool.LabelFormat, false));
        }

        [Fact]
        public void SplitCaseWordSplitsWordsAtTheirCapitalInitials()
        {
            Assert.Equal(new[] { "Hello", "World", "Foo" }, "HelloWorldFoo".SplitCaseWord());
            // Capitals in a row do not start new words, so ABCdef stays whole.
            Assert.Equal(new[] { "ABCdef" }, "ABCdef".SplitCaseWord());
            // Commas and spaces also separate words, and the count argument stops after that many
            // words.
            Assert.Equal(new[] { "get", "Name", "old", "Value" }, "getName, oldValue".SplitCaseWord());
            Assert.Equal(new[] { "get", "Name" }, "getName oldValue".SplitCaseWord(2));
            Assert.Empty(" ".SplitCaseWord());
            // A full-width comma separates keywords like a dot; null gives an empty result.
            Assert.Equal(new[] { "bad", "word", "here" }, "bad.word，here".SplitKeyword());
            Assert.Empty(((string)null).SplitKeyword());
        }

        [Fact]
        public void DescriptionsPickTheirBand()
        {
            Assert.Equal(new[] { "普通会员V1", "Vip会员V1", "高级Vip会员V1", "普通管理V2", "高级管理V10", "站长" }, new[] { 0, 20, 40, 81, 99, 100 }.Select(x => x.GetLevelStr()));
            // Times are offsets from now and sit mid-band (10 and 40 minutes, 5.5 hours, 3.5
            // days), so the run time cannot push one across a boundary.
            Assert.Equal(new[] { "未知", "在线", "刚刚离线", "离线5个小时", "离线3天", "离线2个月", "离线1年" },
                new DateTime?[] { null, DateTime.Now.AddMinutes(-10), DateTime.Now.AddMinutes(-40), DateTime.Now.AddHours(-5.5), DateTime.Now.AddDays(-3.5), DateTime.Now.AddDays(-65), DateTime.Now.AddDays(-400) }.Select(x => x.GetOffStr()));
            // Sizes step by 1000, not 1024: -1500 gives -1.5KB, and the sign is kept.
            Assert.Equal(new[] { "未知", "999B", "-1.5KB", "2.5MB", "3GB", "1.25TB" }, new long?[] { null, 999, -1500, 2500000, 3000000000, 1250000000000 }.Select(x => x.GetFileSizeStr()));
            // An int is read as cents, so 1999 gives 19.99; a double drops trailing zeros, so
            // 12.001 gives 12.
            Assert.Equal("19.99元", 1999.ToMoneyString());
            Assert.Equal("12元", 12.001.ToMoneyString());
        }

        [Fact]
        public void RandomStringsAreLettersAndDigits()
        {
            string s = StringTool.GetRandString(64);

            Assert.Equal(64, s.Length);
            Assert.True(s.All(StringTool.IsCharOrNumber));
        }

        [Fact]
        public void CharAndStringChecks()
        {
            Assert.True("a?b".HaveOtherChar() && !"ab".HaveOtherChar());
            Assert.True("v1".HaveNumberOr() && "a.b".HaveNumberOr() && !"ab".HaveNumberOr());
            Assert.True("0123".IsAllNum() && !"12a".IsAllNum() && !"".IsAllNum());
            Assert.True('_'.IsCharOrNumberAnd(new[] { '_' }) && !'-'.IsCharOrNumberAnd(new[] { '_' }));
            Assert.True('Z'.IsAZChar() && !'5'.IsAZChar() && '5'.IsNumber() && !'中'.IsCharOrNumber());
            Assert.Equal(2, "abC".IndexOfChar(char.IsUpper));
            Assert.Equal(-1, "abC".IndexOfChar(char.IsUpper, 3));
        }
    }
}
