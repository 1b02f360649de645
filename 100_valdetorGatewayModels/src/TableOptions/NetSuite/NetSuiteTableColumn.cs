namespace valdetor.Gateway.Models.TableOptions.NetSuite
{
    public class NetSuiteTableColumn
    {
        public string Name { get; set; }
        public string Join { get; set; }

        /// <summary>
        /// Joins the name with a dot only when Join is set, so a Join of "x" and a Name of "y" give
        /// "x.y"; an empty Join still yields ".y".
        /// </summary>
        public string FullName => Join == null ? Name : $"{Join}.{Name}";

        /// <summary>
        /// Can be "asc" or "desc". Null otherwise 
        /// </summary>
        public string Sort { get; set; }

        public string ColumnTypeName { get; set; }

        /// <summary>
        /// The nullable flags here leave "not set" apart from false, so code reading them must
        /// choose a default for null.
        /// </summary>
        public bool? IsPrimaryKey { get; set; }
        public bool? ExcludeInSearch { get; set; }

        /// <summary>
        /// FormatAsUTC is true, this works only for Date columns type
        /// 
        /// This should apply only to columns that:
        /// 1) Have DatetimeTimezone.UTC timezone implicitly inserted along with the date 
        /// 2) Have DatetimeTimezone.Local timezone implicitly inserted along with the date 
        /// 
        /// See the difference:
        /// https://system.na3.netsuite.com/app/help/helpcenter.nl?fid=section_4387798646.html&whence=
        /// </summary>
        public bool? FormatAsUtc { get; set; }
        public bool? IsMainDateColumn { get; set; }

        /// <summary>
        /// To visualize it in Table Preview page only.
        /// </summary>
        public string ValueProperty { get; set; }
    }
}
