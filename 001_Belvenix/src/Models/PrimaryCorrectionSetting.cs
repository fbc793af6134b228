/*
 * Builds a fixed catalogue of automatic correction codes, each tagged with a subgroup's Persian
 * display label and one of four ErrorKind values. SubGroup supplies shared Key/Display pairs as
 * static instances, and FillGlobalPrimaryCorrectionSetting projects an inline tuple table into new
 * PrimaryCorrectionSetting objects. Nothing is fetched or cached, so each call builds the same
 * list afresh.
 */
using System.Collections.Generic;
using System.Linq;
namespace Belvenix.Models
{
    /// <summary>
    /// Pairs one correction code with its group label and kind. FillGlobalPrimaryCorrectionSetting
    /// reads no instance state, so even an empty instance can produce the full list.
    /// </summary>
    public  class PrimaryCorrectionSetting
    {
        public string ErrorCode { get; set; }
        /// <summary>
        /// Holds a SubGroup's Display text, not its Key, so grouping by this property groups by the
        /// Persian label.
        /// </summary>
        public string GroupName { get; set; }
        /// <summary>
        /// The coarser grouping, with several subgroups sharing one kind.
        /// </summary>
        public ErrorKind Kind { get; set; }

        /// <summary>
        /// In the table, dastooreKhat covers Pishvand, Pasvand and Tanvin. Nevise covers both He-Ye
        /// subgroups, ArabicChars and UnicodeChars. Fasele covers the two punctuation subgroups,
        /// and Number covers EnglishNum and ArabicNum.
        /// </summary>
        public enum ErrorKind
        {
            /// <summary>
            /// First member, value 0, and so the default Kind of an instance made with the
            /// parameterless constructor.
            /// </summary>
            dastooreKhat,
            Nevise,
            Number,
            Fasele
        }

        /// <summary>
        /// Each static field is one shared, prebuilt label pair; the table reads only Display.
        /// </summary>
        public class SubGroup
        {
            /// <summary>
            /// Repeats the field's own name as text.
            /// </summary>
            public string Key { get; set; }
            /// <summary>
            /// Persian label, and the text that ends up in PrimaryCorrectionSetting.GroupName.
            /// </summary>
            public string Display { get; set; }
            public static readonly SubGroup Pishvand = new SubGroup { Key = "Pishvand", Display = "اصلاح پیشوند واژه\u200Cها" };
            public static readonly SubGroup Pasvand = new SubGroup { Key = "Pasvand", Display = "اصلاح پسوند واژه\u200Cها" };
            public static readonly SubGroup Tanvin = new SubGroup { Key = "Tanvin", Display = "اصلاح نگارش تنوین" };
            public static readonly SubGroup ArabicChars = new SubGroup { Key = "ArabicChars", Display = "اصلاح نویسه\u200Cهای عربی" };
            public static readonly SubGroup UnicodeChars = new SubGroup { Key = "UnicodeChars", Display = "اصلاح نویسه\u200Cهای نادرست بر اساس یونیکد" };
            /// <summary>
            /// Shares code SC3_1 with HeYeToNim in the table.
            /// </summary>
            public static readonly SubGroup HeYeToShish = new SubGroup { Key = "HeYeToShish", Display = "اصلاح «ه ی» یا «ه\u200Cی» به «هٔ»" };
            public static readonly SubGroup HeYeToNim = new SubGroup { Key = "HeYeToNim", Display = "اصلاح «ه ی» به «ه\u200Cی»" };
            /// <summary>
            /// EnglishNum and ArabicNum are the only subgroups used with ErrorKind.Number, one code
            /// each.
            /// </summary>
            public static readonly SubGroup EnglishNum = new SubGroup { Key = "EnglishNum", Display = "اصلاح اعداد انگلیسی" };
            public static readonly SubGroup ArabicNum = new SubGroup { Key = "ArabicNum", Display = "اصلاح اعداد عربی" };
            public static readonly SubGroup BeforePunctuation = new SubGroup { Key = "BeforePunctuation", Display = "اصلاح فاصلهٔ پیش از علائم نگارشی" };
            public static readonly SubGroup AfterPunctuation = new SubGroup { Key = "AfterPunctuation", Display = "اصلاح فاصلهٔ پس از علائم نگارشی" };
        }

        /// <summary>
        /// Stores the values as given, with no checks; null code or group name is accepted.
        /// </summary>
        public PrimaryCorrectionSetting(string codeInp, string groupNameInp, ErrorKind errorKindInp)
        {
            ErrorCode = codeInp;
            GroupName = groupNameInp;
            Kind = errorKindInp;
        }
        /// <summary>
        /// Leaves ErrorCode and GroupName null and Kind at dastooreKhat.
        /// </summary>
        public PrimaryCorrectionSetting( ) { }
        /// <summary>
        /// The table holds 61 entries in this order: 17 dastooreKhat, 13 Nevise, 29 Fasele and 2
        /// Number. SC3_1 appears twice, under HeYeToShish and HeYeToNim, so a lookup by ErrorCode
        /// can return two settings.
        /// </summary>
        public List<PrimaryCorrectionSetting> FillGlobalPrimaryCorrectionSetting()
        {
            (string Code, string GroupName, ErrorKind Kind)[] pworr =  {
                     // ErrorCode     GroupName                                     Kind
            /*Pish*/   ("SC0_11",    SubGroup.Pishvand.Display , ErrorKind.dastooreKhat),
              /*Pish*/   ("SC0_12",    SubGroup.Pishvand.Display , ErrorKind.dastooreKhat),
              /*Pish*/   ("SC0_21",    SubGroup.Pishvand.Display , ErrorKind.dastooreKhat),
              /*Pish*/   ("SC0_22",    SubGroup.Pishvand.Display , ErrorKind.dastooreKhat),
              /*Pas*/   ("SC0_31",    SubGroup.Pasvand.Display , ErrorKind.dastooreKhat),
              /*Pas*/   ("SC0_32",    SubGroup.Pasvand.Display , ErrorKind.dastooreKhat),
              /*Pas*/   ("SC0_41",    SubGroup.Pasvand.Display , ErrorKind.dastooreKhat),
              /*Pas*/   ("SC0_42",    SubGroup.Pasvand.Display , ErrorKind.dastooreKhat),
              /*Pas*/   ("SC0_51",    SubGroup.Pasvand.Display , ErrorKind.dastooreKhat),
              /*Pas*/   ("SC0_52",    SubGroup.Pasvand.Display , ErrorKind.dastooreKhat),
              /*Pas*/   ("SC0_61",    SubGroup.Pasvand.Display , ErrorKind.dastooreKhat),
              /*Pas*/   ("SC0_62",    SubGroup.Pasvand.Display , ErrorKind.dastooreKhat),
              /*Pas*/   ("SC0_71",    SubGroup.Pasvand.Display , ErrorKind.dastooreKhat),
              /*Pas*/   ("SC0_80",    SubGroup.Pasvand.Display , ErrorKind.dastooreKhat),
              /*Pas*/   ("SC0_3",    SubGroup.Pasvand.Display , ErrorKind.dastooreKhat),
              /*Pas*/   ("SC0_3_5",    SubGroup.Pasvand.Display , ErrorKind.dastooreKhat),
            /*Tanvin*/   ("SC0_6",    SubGroup.Tanvin.Display , ErrorKind.dastooreKhat),

            /*He Ye*/   ("SC16",    SubGroup.HeYeToShish.Display , ErrorKind.Nevise),
            /*He Ye*/   ("SC3_1",    SubGroup.HeYeToShish.Display , ErrorKind.Nevise),
            /*He Ye*/   ("SC3_1",    SubGroup.HeYeToNim.Display , ErrorKind.Nevise),

            /*Arab Char*/   ("CRV9",    SubGroup.ArabicChars.Display , ErrorKind.Nevise),
            /*Arab Char*/   ("CRV8",    SubGroup.ArabicChars.Display , ErrorKind.Nevise),

            /*Uni Char*/   ("CRV1_1",    SubGroup.UnicodeChars.Display , ErrorKind.Nevise),
            /*Uni Char*/   ("CRV1_2",    SubGroup.UnicodeChars.Display , ErrorKind.Nevise),
            /*Uni Char*/   ("CRV1_3",    SubGroup.UnicodeChars.Display , ErrorKind.Nevise),
            /*Uni Char*/   ("CRV1_5",    SubGroup.UnicodeChars.Display , ErrorKind.Nevise),
            /*Uni Char*/   ("CRV1_6",    SubGroup.UnicodeChars.Display , ErrorKind.Nevise),
            /*Uni Char*/   ("CRV2",    SubGroup.UnicodeChars.Display , ErrorKind.Nevise),
            /*Uni Char*/   ("CRV4",    SubGroup.UnicodeChars.Display , ErrorKind.Nevise),
            /*Uni Char*/   ("CRV7",    SubGroup.UnicodeChars.Display , ErrorKind.Nevise),


            /*BeforePunc*/    ("PUV1",    SubGroup.BeforePunctuation.Display , ErrorKind.Fasele),
            /*BeforePunc*/    ("PUV6",    SubGroup.BeforePunctuation.Display , ErrorKind.Fasele),
            /*BeforePunc*/    ("PUV10",    SubGroup.BeforePunctuation.Display , ErrorKind.Fasele),
            /*BeforePunc*/    ("PUV22",    SubGroup.BeforePunctuation.Display , ErrorKind.Fasele),
            /*BeforePunc*/    ("PUV22_1",    SubGroup.BeforePunctuation.Display , ErrorKind.Fasele),
            /*BeforePunc*/    ("PUV22_2",    SubGroup.BeforePunctuation.Display , ErrorKind.Fasele),
            /*BeforePunc*/    ("PUV22_3",    SubGroup.BeforePunctuation.Display , ErrorKind.Fasele),
            /*BeforePunc*/    ("PUV29_1",    SubGroup.BeforePunctuation.Display , ErrorKind.Fasele),
            /*BeforePunc*/    ("PUV29_2",    SubGroup.BeforePunctuation.Display , ErrorKind.Fasele),
            /*BeforePunc*/    ("PUV29_5",    SubGroup.BeforePunctuation.Display , ErrorKind.Fasele),
            /*BeforePunc*/    ("PUV31_1",    SubGroup.BeforePunctuation.Display , ErrorKind.Fasele),
            /*BeforePunc*/    ("PUV31_2",    SubGroup.BeforePunctuation.Display , ErrorKind.Fasele),
            /*BeforePunc*/    ("PUV31_3",    SubGroup.BeforePunctuation.Display , ErrorKind.Fasele),
            /*BeforePunc*/    ("PUV37_1",    SubGroup.BeforePunctuation.Display , ErrorKind.Fasele),
            /*BeforePunc*/    ("PUV37_2",    SubGroup.BeforePunctuation.Display , ErrorKind.Fasele),
            /*BeforePunc*/    ("PUV41",    SubGroup.BeforePunctuation.Display , ErrorKind.Fasele),

            /*AfterPunc*/   ("PUV3",    SubGroup.AfterPunctuation.Display , ErrorKind.Fasele),
            /*AfterPunc*/    ("PUV8",    SubGroup.AfterPunctuation.Display , ErrorKind.Fasele),
            /*AfterPunc*/    ("PUV12",    SubGroup.AfterPunctuation.Display , ErrorKind.Fasele),
            /*AfterPunc*/    ("PUV14",    SubGroup.AfterPunctuation.Display , ErrorKind.Fasele),
            /*AfterPunc*/    ("PUV25",    SubGroup.AfterPunctuation.Display , ErrorKind.Fasele),
            /*AfterPunc*/    ("PUV30_1",    SubGroup.AfterPunctuation.Display , ErrorKind.Fasele),
            /*AfterPunc*/    ("PUV30_2",    SubGroup.AfterPunctuation.Display , ErrorKind.Fasele),
            /*AfterPunc*/    ("PUV30_3",    SubGroup.AfterPunctuation.Display , ErrorKind.Fasele),
            /*AfterPunc*/    ("PUV32_1",    SubGroup.AfterPunctuation.Display , ErrorKind.Fasele),
            /*AfterPunc*/    ("PUV32_2",    SubGroup.AfterPunctuation.Display , ErrorKind.Fasele),
            /*AfterPunc*/    ("PUV32_3",    SubGroup.AfterPunctuation.Display , ErrorKind.Fasele),
            /*AfterPunc*/    ("PUV35_1",    SubGroup.AfterPunctuation.Display , ErrorKind.Fasele),
            /*AfterPunc*/    ("PUV35_2",    SubGroup.AfterPunctuation.Display , ErrorKind.Fasele),

            /*En Num*/ ("NUM_EN_ERR",    SubGroup.EnglishNum.Display , ErrorKind.Number),
            /*Ar Num*/ ("NUM_AR_ERR",    SubGroup.ArabicNum.Display , ErrorKind.Number)};

            // Keeps the table order and returns a new list of new objects on each call, so changes
            // a caller makes to its copy reach no other caller.
            return pworr.Select(i => new PrimaryCorrectionSetting(i.Code, i.GroupName, i.Kind)).ToList();

        }
    }
}
