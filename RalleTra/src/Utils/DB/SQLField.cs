namespace RalleTra.Utils.DB {
    /// <summary>
    ///  Konstruktoren für Typ siehe unten 
    /// </summary>
    public class SqlDateField : SqlField {
        public SqlDateField(string content)
            : base(content) {
            this.Typ = new SQLFieldType {FieldType = SQLFieldType.FIELDTYPES.FT_DATETIME};
        }

        /// <summary>
        /// Stored as text, day first with dots: 5 March 2021 becomes "05.03.2021".
        /// </summary>
        public SqlDateField(System.DateTime? content) {
            this.Typ.FieldType = SQLFieldType.FIELDTYPES.FT_DATETIME;
            // Both a missing value and DateTime.MinValue (1 January of year 1) store null, so an
            // unset date is written as no value.
            if (!content.HasValue || (content.Value.Day == 1 && content.Value.Month == 1 && content.Value.Year == 1))
                Content = null;
            else Content = string.Format("{0:dd.MM.yyyy}", content);
        }
    }

    /// <summary>
    ///  Konstruktoren für Typ siehe unten 
    /// </summary>
    public class SqlTimeField : SqlField {
        public SqlTimeField(string content)
            : base(content) {
            this.Typ = new SQLFieldType {FieldType = SQLFieldType.FIELDTYPES.FT_TIME};
        }

        public SqlTimeField(System.DateTime? content) {
            this.Typ.FieldType = SQLFieldType.FIELDTYPES.FT_TIME;
            // Same null rule as the date field. The hour has no leading zero, as in "05.03.2021
            // 9:05:00".
            if (!content.HasValue || (content.Value.Day == 1 && content.Value.Month == 1 && content.Value.Year == 1))
                Content = null;
            else Content = string.Format("{0:dd.MM.yyyy H:mm:ss}", content);
        }
    }


    /// <summary>
    ///  Konstruktoren für Typ siehe unten 
    /// </summary>
    public class SqlIntField : SqlField {
        public SqlIntField(string content)
            : base(content) {
            this.Typ = new SQLFieldType {FieldType = SQLFieldType.FIELDTYPES.FT_INT};
        }

        public SqlIntField(int numcontent)
            : base("") {
            this.Typ = new SQLFieldType {FieldType = SQLFieldType.FIELDTYPES.FT_INT};
            this.Content = numcontent.ToString();
        }
    }

    /// <summary>
    ///  Konstruktoren für Typ siehe unten 
    /// </summary>
    public class SqlBoolField : SqlField {
        public SqlBoolField(string content)
            : base(content) {
            // Yes/no values are typed as integer fields; the bool constructor writes "1" for true
            // and "0" for false.
            this.Typ = new SQLFieldType {FieldType = SQLFieldType.FIELDTYPES.FT_INT};
        }

        public SqlBoolField(bool boolcontent)
            : base("") {
            this.Typ = new SQLFieldType {FieldType = SQLFieldType.FIELDTYPES.FT_INT};
            this.Content = boolcontent ? "1" : "0";
        }
    }

    /// <summary>
    ///  Konstruktoren für Typ siehe unten 
    /// </summary>
    public class SqlFloatField : SqlField {
        public SqlFloatField(string content)
            : base(content) {
            this.Typ = new SQLFieldType {FieldType = SQLFieldType.FIELDTYPES.FT_FLOAT};
        }

        public SqlFloatField(double? content)
            : base("") {
            // A null value gives an empty string. Otherwise the value is written in German form,
            // 1.5 as "1,5", which is the form that the float type's ToSQL reads.
            this.Content = string.Format(System.Globalization.CultureInfo.GetCultureInfo("de-DE"), "{0}", content);
            this.Typ = new SQLFieldType {FieldType = SQLFieldType.FIELDTYPES.FT_FLOAT};
        }
    }

    /// <summary>
    ///  Konstruktoren für Typ siehe unten 
    /// </summary>
    public class SqlTextField : SqlField {
        public SqlTextField(string content) : base(content) {
            this.Typ = new SQLFieldType {FieldType = SQLFieldType.FIELDTYPES.FT_TEXT};
        }
    }
}
