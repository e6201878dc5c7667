/*
 * Holds log entries in memory as a typed DataSet with one table, "Entries", of 24 columns that all
 * reject nulls and are keyed by a unique int Entry. EntriesDataSet builds that table in InitClass
 * and keeps a reference to it, and EntriesDataTable keeps one field per column; the InitVars
 * methods look both up again by name after a clone, a deserialization, an XML read or a table
 * removal. EntriesRow reads and writes its values through the table's column fields, so those
 * fields must be bound before any row is used. The table re-raises the base row events as typed
 * EntriesRowChangeEvent arguments, and the binary and XML paths each rebuild the typed table
 * before loading data. Warning 1591, about public members with no XML doc comment, is switched off
 * for the file and restored at its end.
 */
#pragma warning disable 1591

namespace WelmeVio.Logging.ContextLogger {
    using System;
    using System.Data;
    
    
    /// <summary>
    ///Represents a strongly typed in-memory cache of data.
    ///</summary>
    [global::System.Serializable()]
    [global::System.ComponentModel.DesignerCategoryAttribute("code")]
    [global::System.ComponentModel.ToolboxItem(true)]
    [global::System.Xml.Serialization.XmlSchemaProviderAttribute("GetTypedDataSetSchema")]
    [global::System.Xml.Serialization.XmlRootAttribute("EntriesDataSet")]
    [global::System.ComponentModel.Design.HelpKeywordAttribute("vs.data.DataSet")]
    public class EntriesDataSet : DataSet {
        
        /// <summary>
        /// Points at the "Entries" table in Tables. InitVars sets it from a lookup by name, so it
        /// becomes null if no table of that name is present, for example after the table is
        /// removed.
        /// </summary>
        private EntriesDataTable tableEntries;

        /// <summary>
        /// InitClass runs between BeginInit and EndInit so the schema is set up as a single
        /// initialization. SchemaChanged is then hooked to both Tables and Relations so that
        /// removing a table refreshes the cached reference.
        /// </summary>
        public EntriesDataSet() {
            this.BeginInit();
            this.InitClass();
            System.ComponentModel.CollectionChangeEventHandler schemaChangedHandler1 = new System.ComponentModel.CollectionChangeEventHandler(this.SchemaChanged);
            base.Tables.CollectionChanged += schemaChangedHandler1;
            base.Relations.CollectionChanged += schemaChangedHandler1;
            this.EndInit();
        }
        
        /// <summary>
        /// Deserialization constructor. The false passed to the base tells DataSet not to build the
        /// schema itself, so each branch below puts a schema in place before the row data is read.
        /// </summary>
        protected EntriesDataSet(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) : 
                base(info, context, false) {
            // On the binary path the base has already restored the tables as EntriesDataTable
            // objects, and each of those bound its own columns in its serialization constructor.
            // InitVars(false) therefore only picks up the table reference, and the method returns
            // early after hooking the handlers.
            if ((this.IsBinarySerialized(info, context) == true)) {
                this.InitVars(false);
                System.ComponentModel.CollectionChangeEventHandler schemaChangedHandler1 = new System.ComponentModel.CollectionChangeEventHandler(this.SchemaChanged);
                this.Tables.CollectionChanged += schemaChangedHandler1;
                this.Relations.CollectionChanged += schemaChangedHandler1;
                return;
            }
            // The XML path stores the schema as a string under the "XmlSchema" key, and both
            // branches below parse it.
            string strSchema = ((string)(info.GetValue("XmlSchema", typeof(string))));
            // With IncludeSchema the schema is parsed into a plain DataSet first. An
            // EntriesDataTable is built from its "Entries" table, copying only table-level
            // settings, and the Merge with MissingSchemaAction.Add then brings in the columns and
            // the rest of the schema.
            if ((this.DetermineSchemaSerializationMode(info, context) == global::System.Data.SchemaSerializationMode.IncludeSchema)) {
                DataSet ds = new DataSet();
                ds.ReadXmlSchema(new global::System.Xml.XmlTextReader(new global::System.IO.StringReader(strSchema)));
                if ((ds.Tables["Entries"] != null)) {
                    base.Tables.Add(new EntriesDataTable(ds.Tables["Entries"]));
                }

                // The DataSet-level settings are copied before the Merge so the merged schema
                // lands under the same name, namespace, locale and case rules as the source.
                this.DataSetName = ds.DataSetName;
                this.Prefix = ds.Prefix;
                this.Namespace = ds.Namespace;
                this.Locale = ds.Locale;
                this.CaseSensitive = ds.CaseSensitive;
                this.EnforceConstraints = ds.EnforceConstraints;
                this.Merge(ds, false, global::System.Data.MissingSchemaAction.Add);
                // Binds the table reference and its column fields after the Merge, because only
                // then do the columns exist.
                this.InitVars();
            }
            else {
                // In any other mode the schema string is read straight into this instance.
                this.ReadXmlSchema(new global::System.Xml.XmlTextReader(new global::System.IO.StringReader(strSchema)));
            }
            // Loads the serialized rows into the tables. This has to come after the schema step,
            // because the rows need their columns to exist.
            this.GetSerializationData(info, context);
            // The handlers are hooked only here, after the schema work above, so that table
            // removals made from now on rebind the cached reference.
            System.ComponentModel.CollectionChangeEventHandler schemaChangedHandler = new System.ComponentModel.CollectionChangeEventHandler(this.SchemaChanged);
            base.Tables.CollectionChanged += schemaChangedHandler;
            this.Relations.CollectionChanged += schemaChangedHandler;
        }
        
        /// <summary>
        /// Typed access to the Entries table. It returns the cached field, which is null if the
        /// table has been removed.
        /// </summary>
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.ComponentModel.Browsable(false)]
        [global::System.ComponentModel.DesignerSerializationVisibility(global::System.ComponentModel.DesignerSerializationVisibility.Content)]
        public EntriesDataTable Entries {
            get {
                return this.tableEntries;
            }
        }
        
        /// <summary>
        /// Hides the base Tables with the same collection. The attributes hide it from property
        /// grids and let designers serialize its contents.
        /// </summary>
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.ComponentModel.Browsable(false)]
        [global::System.ComponentModel.DesignerSerializationVisibility(global::System.ComponentModel.DesignerSerializationVisibility.Content)]
        public new DataTableCollection Tables {
            get {
                return base.Tables;
            }
        }
        
        /// <summary>
        /// Hides the base Relations with the same collection and the same designer attributes as
        /// Tables.
        /// </summary>
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.ComponentModel.Browsable(false)]
        [global::System.ComponentModel.DesignerSerializationVisibility(global::System.ComponentModel.DesignerSerializationVisibility.Content)]
        public new DataRelationCollection Relations {
            get {
                return base.Relations;
            }
        }
        
        /// <summary>
        /// Rebuilds the default schema by running InitClass between BeginInit and EndInit, as the
        /// public constructor does. Unlike that constructor, it does not hook SchemaChanged.
        /// </summary>
        protected override void InitializeDerivedDataSet() {
            this.BeginInit();
            this.InitClass();
            this.EndInit();
        }
        
        /// <summary>
        /// base.Clone copies the schema into a new EntriesDataSet. InitVars then points the clone's
        /// cached table and column fields at its own copies, and the schema serialization mode is
        /// copied across explicitly.
        /// </summary>
        public override DataSet Clone() {
            EntriesDataSet cln = ((EntriesDataSet)(base.Clone()));
            cln.InitVars();
            cln.SchemaSerializationMode = this.SchemaSerializationMode;
            return cln;
        }
        
        /// <summary>
        /// Returning false keeps component serialization from writing Tables out separately, since
        /// InitClass already defines them.
        /// </summary>
        protected override bool ShouldSerializeTables() {
            return false;
        }
        
        /// <summary>
        /// Returning false keeps Relations out of component serialization for the same reason as
        /// Tables.
        /// </summary>
        protected override bool ShouldSerializeRelations() {
            return false;
        }
        
        /// <summary>
        /// XML read path, which checks the stream's schema mode first.
        /// </summary>
        protected override void ReadXmlSerializable(global::System.Xml.XmlReader reader) {
            if ((this.DetermineSchemaSerializationMode(reader) == global::System.Data.SchemaSerializationMode.IncludeSchema)) {
                // Reset clears the existing tables. Their removal raises SchemaChanged, which sets
                // the cached table reference to null until InitVars runs at the end of this
                // branch.
                this.Reset();
                DataSet ds = new DataSet();
                // The XML is read into a plain DataSet, and the typed table is then rebuilt from
                // it the same way the deserialization constructor does.
                ds.ReadXml(reader);
                if ((ds.Tables["Entries"] != null)) {
                    base.Tables.Add(new EntriesDataTable(ds.Tables["Entries"]));
                }

                this.DataSetName = ds.DataSetName;
                this.Prefix = ds.Prefix;
                this.Namespace = ds.Namespace;
                this.Locale = ds.Locale;
                this.CaseSensitive = ds.CaseSensitive;
                this.EnforceConstraints = ds.EnforceConstraints;
                this.Merge(ds, false, global::System.Data.MissingSchemaAction.Add);
                this.InitVars();
            }
            else {
                // Without an embedded schema the XML is read into the schema this instance already
                // has, and the cached references are bound again afterwards.
                this.ReadXml(reader);
                this.InitVars();
            }
        }
        
        /// <summary>
        /// Writes this DataSet's schema to a memory stream and parses it back into an XmlSchema
        /// object. The stream is rewound to position 0 between the two steps; without that, the
        /// reader would start at the end and find nothing.
        /// </summary>
        protected override global::System.Xml.Schema.XmlSchema GetSchemaSerializable() {
            global::System.IO.MemoryStream stream = new global::System.IO.MemoryStream();
            this.WriteXmlSchema(new global::System.Xml.XmlTextWriter(stream, null));
            stream.Position = 0;
            return global::System.Xml.Schema.XmlSchema.Read(new global::System.Xml.XmlTextReader(stream), null);
        }
        
        /// <summary>
        /// Binds the table reference and also the table's column fields.
        /// </summary>
        internal void InitVars() {
            this.InitVars(true);
        }
        
        /// <summary>
        /// Looks the table up by name. With initTable false the table's own column fields are left
        /// as they are, which the binary path relies on because the table has already bound them.
        /// </summary>
        internal void InitVars(bool initTable) {
            this.tableEntries = ((EntriesDataTable)(base.Tables["Entries"]));
            if ((initTable == true)) {
                if ((this.tableEntries != null)) {
                    this.tableEntries.InitVars();
                }
            }
        }
        
        /// <summary>
        /// Sets the DataSet-level names and rules, then creates the single Entries table.
        /// IncludeSchema means the schema is written out together with the data when this DataSet
        /// is serialized.
        /// </summary>
        private void InitClass() {
            this.DataSetName = "EntriesDataSet";
            this.Prefix = "";
            this.Namespace = "http://www.tempuri.org/EntriesDataSet.xsd";
            this.EnforceConstraints = true;
            this.SchemaSerializationMode = global::System.Data.SchemaSerializationMode.IncludeSchema;
            this.tableEntries = new EntriesDataTable();
            base.Tables.Add(this.tableEntries);
        }
        
        /// <summary>
        /// Returning false keeps the Entries property out of designer serialization.
        /// </summary>
        private bool ShouldSerializeEntries() {
            return false;
        }
        
        /// <summary>
        /// Only Remove actions cause a rebind. For example, after Tables.Remove("Entries") the
        /// cached reference becomes null. An Add does not rebind, so a table added later under that
        /// name is not seen until InitVars runs.
        /// </summary>
        private void SchemaChanged(object sender, global::System.ComponentModel.CollectionChangeEventArgs e) {
            if ((e.Action == global::System.ComponentModel.CollectionChangeAction.Remove)) {
                this.InitVars();
            }
        }
        
        /// <summary>
        /// Schema provider named in the XmlSchemaProvider attribute. It creates a fresh
        /// EntriesDataSet, adds that DataSet's full schema to the set, and returns a complex type
        /// whose sequence holds one "any" element in the DataSet's namespace.
        /// </summary>
        public static global::System.Xml.Schema.XmlSchemaComplexType GetTypedDataSetSchema(global::System.Xml.Schema.XmlSchemaSet xs) {
            EntriesDataSet ds = new EntriesDataSet();
            global::System.Xml.Schema.XmlSchemaComplexType type = new global::System.Xml.Schema.XmlSchemaComplexType();
            global::System.Xml.Schema.XmlSchemaSequence sequence = new global::System.Xml.Schema.XmlSchemaSequence();
            xs.Add(ds.GetSchemaSerializable());
            global::System.Xml.Schema.XmlSchemaAny any = new global::System.Xml.Schema.XmlSchemaAny();
            any.Namespace = ds.Namespace;
            sequence.Items.Add(any);
            type.Particle = sequence;
            return type;
        }
        
        /// <summary>
        /// Signature of the four typed row events that EntriesDataTable raises.
        /// </summary>
        public delegate void EntriesRowChangeEventHandler(object sender, EntriesRowChangeEvent e);
        
        /// <summary>
        ///Represents the strongly named DataTable class.
        ///</summary>
        [global::System.Serializable()]
        [global::System.Xml.Serialization.XmlSchemaProviderAttribute("GetTypedTableSchema")]
        public class EntriesDataTable : DataTable, global::System.Collections.IEnumerable {
            
            /// <summary>
            /// The column fields are set by InitClass when the table is built, or by InitVars after
            /// a lookup by name, and every EntriesRow accessor reads through them.
            /// </summary>
            private DataColumn columnEntry;

            private DataColumn columnDate;

            private DataColumn columnTime;

            private DataColumn columnEventLevel;

            private DataColumn columnEventTitle;

            private DataColumn columnEventDescription;

            private DataColumn columnErrorNumber;

            private DataColumn columnIsException;

            private DataColumn columnExceptionName;

            private DataColumn columnExceptionMessage;

            private DataColumn columnFileName;

            private DataColumn columnLineNumber;

            private DataColumn columnLineColumnNumber;

            private DataColumn columnObjectAccessType;

            private DataColumn columnItemName;

            private DataColumn columnType;

            private DataColumn columnAssembly;

            private DataColumn columnMachine;

            private DataColumn columnAppDomain;

            private DataColumn columnProcessID;

            private DataColumn columnThreadID;

            private DataColumn columnThreadName;

            private DataColumn columnContextID;

            private DataColumn columnUser;
            
            /// <summary>
            /// The table name is set before InitClass, so the table is named "Entries" before its
            /// columns are created.
            /// </summary>
            public EntriesDataTable() {
                this.TableName = "Entries";
                this.BeginInit();
                this.InitClass();
                this.EndInit();
            }
            
            /// <summary>
            /// Copies only table-level settings from a plain table; columns and rows arrive later
            /// through Merge. The source table must belong to a DataSet, because its DataSet is
            /// read here. CaseSensitive, Locale and Namespace are copied only when they differ from
            /// that DataSet's values, and locales are compared by their string form.
            /// </summary>
            internal EntriesDataTable(DataTable table) {
                this.TableName = table.TableName;
                if ((table.CaseSensitive != table.DataSet.CaseSensitive)) {
                    this.CaseSensitive = table.CaseSensitive;
                }
                if ((table.Locale.ToString() != table.DataSet.Locale.ToString())) {
                    this.Locale = table.Locale;
                }
                if ((table.Namespace != table.DataSet.Namespace)) {
                    this.Namespace = table.Namespace;
                }
                this.Prefix = table.Prefix;
                this.MinimumCapacity = table.MinimumCapacity;
            }
            
            /// <summary>
            /// The base restores the columns and rows from the serialization data, and InitVars
            /// then binds the column fields to them by name.
            /// </summary>
            protected EntriesDataTable(global::System.Runtime.Serialization.SerializationInfo info, global::System.Runtime.Serialization.StreamingContext context) : 
                    base(info, context) {
                this.InitVars();
            }
            
            /// <summary>
            /// Each column property returns its cached field. The field is null if InitVars ran
            /// against a schema that lacks that column name.
            /// </summary>
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public DataColumn EntryColumn {
                get {
                    return this.columnEntry;
                }
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public DataColumn DateColumn {
                get {
                    return this.columnDate;
                }
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public DataColumn TimeColumn {
                get {
                    return this.columnTime;
                }
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public DataColumn EventLevelColumn {
                get {
                    return this.columnEventLevel;
                }
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public DataColumn EventTitleColumn {
                get {
                    return this.columnEventTitle;
                }
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public DataColumn EventDescriptionColumn {
                get {
                    return this.columnEventDescription;
                }
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public DataColumn ErrorNumberColumn {
                get {
                    return this.columnErrorNumber;
                }
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public DataColumn IsExceptionColumn {
                get {
                    return this.columnIsException;
                }
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public DataColumn ExceptionNameColumn {
                get {
                    return this.columnExceptionName;
                }
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public DataColumn ExceptionMessageColumn {
                get {
                    return this.columnExceptionMessage;
                }
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public DataColumn FileNameColumn {
                get {
                    return this.columnFileName;
                }
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public DataColumn LineNumberColumn {
                get {
                    return this.columnLineNumber;
                }
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public DataColumn LineColumnNumberColumn {
                get {
                    return this.columnLineColumnNumber;
                }
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public DataColumn ObjectAccessTypeColumn {
                get {
                    return this.columnObjectAccessType;
                }
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public DataColumn ItemNameColumn {
                get {
                    return this.columnItemName;
                }
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public DataColumn TypeColumn {
                get {
                    return this.columnType;
                }
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public DataColumn AssemblyColumn {
                get {
                    return this.columnAssembly;
                }
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public DataColumn MachineColumn {
                get {
                    return this.columnMachine;
                }
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public DataColumn AppDomainColumn {
                get {
                    return this.columnAppDomain;
                }
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public DataColumn ProcessIDColumn {
                get {
                    return this.columnProcessID;
                }
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public DataColumn ThreadIDColumn {
                get {
                    return this.columnThreadID;
                }
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public DataColumn ThreadNameColumn {
                get {
                    return this.columnThreadName;
                }
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public DataColumn ContextIDColumn {
                get {
                    return this.columnContextID;
                }
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public DataColumn UserColumn {
                get {
                    return this.columnUser;
                }
            }
            
            /// <summary>
            /// Counts every row in Rows.
            /// </summary>
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            [global::System.ComponentModel.Browsable(false)]
            public int Count {
                get {
                    return this.Rows.Count;
                }
            }
            
            /// <summary>
            /// The cast always holds because NewRowFromBuilder creates every row as an EntriesRow.
            /// An index outside the row range makes the row collection throw.
            /// </summary>
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public EntriesRow this[int index] {
                get {
                    return ((EntriesRow)(this.Rows[index]));
                }
            }
            
            /// <summary>
            /// The four typed events fire from the On* overrides below, after the base class has
            /// raised its untyped events.
            /// </summary>
            public event EntriesRowChangeEventHandler EntriesRowChanging;

            public event EntriesRowChangeEventHandler EntriesRowChanged;

            public event EntriesRowChangeEventHandler EntriesRowDeleting;

            public event EntriesRowChangeEventHandler EntriesRowDeleted;

            /// <summary>
            /// Adds a row that the caller built with NewEntriesRow and filled in. The row
            /// collection rejects a row that belongs to another table.
            /// </summary>
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public void AddEntriesRow(EntriesRow row) {
                this.Rows.Add(row);
            }
            
            /// <summary>
            /// Creates a row, fills all 24 values in one go through ItemArray, and appends it.
            /// </summary>
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public EntriesRow AddEntriesRow(int Entry, string Date, string Time, string EventLevel, string EventTitle, string EventDescription, string ErrorNumber, string IsException, string ExceptionName, string ExceptionMessage, string FileName, int LineNumber, int LineColumnNumber, string ObjectAccessType, string ItemName, string Type, string Assembly, string Machine, string AppDomain, int ProcessID, int ThreadID, string ThreadName, int ContextID, string User) {
                EntriesRow rowEntriesRow = ((EntriesRow)(this.NewRow()));
                // The values are matched to columns by position, so this order must follow the
                // order in which InitClass adds the columns. For example, Entry goes at index 0,
                // LineNumber at index 11 and User at index 23.
                rowEntriesRow.ItemArray = new object[] {
                        Entry,
                        Date,
                        Time,
                        EventLevel,
                        EventTitle,
                        EventDescription,
                        ErrorNumber,
                        IsException,
                        ExceptionName,
                        ExceptionMessage,
                        FileName,
                        LineNumber,
                        LineColumnNumber,
                        ObjectAccessType,
                        ItemName,
                        Type,
                        Assembly,
                        Machine,
                        AppDomain,
                        ProcessID,
                        ThreadID,
                        ThreadName,
                        ContextID,
                        User};
                // Adding the row enforces the table's constraints, so a duplicate Entry value
                // throws a ConstraintException here.
                this.Rows.Add(rowEntriesRow);
                return rowEntriesRow;
            }
            
            /// <summary>
            /// Rows.Find searches on the primary key, which the constraint in InitClass sets to
            /// Entry. It returns null when no row has the given value.
            /// </summary>
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public EntriesRow FindByEntry(int Entry) {
                return ((EntriesRow)(this.Rows.Find(new object[] {
                            Entry})));
            }
            
            /// <summary>
            /// Enumerates Rows, so each item comes back as an object that callers cast to
            /// EntriesRow.
            /// </summary>
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public virtual global::System.Collections.IEnumerator GetEnumerator() {
                return this.Rows.GetEnumerator();
            }
            
            /// <summary>
            /// After the base copies the schema, InitVars binds the clone's column fields to the
            /// clone's own columns.
            /// </summary>
            public override DataTable Clone() {
                EntriesDataTable cln = ((EntriesDataTable)(base.Clone()));
                cln.InitVars();
                return cln;
            }
            
            /// <summary>
            /// The base class calls this when it needs a new table of this type, for example while
            /// cloning, so copies stay EntriesDataTable.
            /// </summary>
            protected override DataTable CreateInstance() {
                return new EntriesDataTable();
            }
            
            /// <summary>
            /// Looks up each column by name. A name that is not present leaves its field null, and
            /// the matching EntriesRow property then fails when used.
            /// </summary>
            internal void InitVars() {
                this.columnEntry = base.Columns["Entry"];
                this.columnDate = base.Columns["Date"];
                this.columnTime = base.Columns["Time"];
                this.columnEventLevel = base.Columns["EventLevel"];
                this.columnEventTitle = base.Columns["EventTitle"];
                this.columnEventDescription = base.Columns["EventDescription"];
                this.columnErrorNumber = base.Columns["ErrorNumber"];
                this.columnIsException = base.Columns["IsException"];
                this.columnExceptionName = base.Columns["ExceptionName"];
                this.columnExceptionMessage = base.Columns["ExceptionMessage"];
                this.columnFileName = base.Columns["FileName"];
                this.columnLineNumber = base.Columns["LineNumber"];
                this.columnLineColumnNumber = base.Columns["LineColumnNumber"];
                this.columnObjectAccessType = base.Columns["ObjectAccessType"];
                this.columnItemName = base.Columns["ItemName"];
                this.columnType = base.Columns["Type"];
                this.columnAssembly = base.Columns["Assembly"];
                this.columnMachine = base.Columns["Machine"];
                this.columnAppDomain = base.Columns["AppDomain"];
                this.columnProcessID = base.Columns["ProcessID"];
                this.columnThreadID = base.Columns["ThreadID"];
                this.columnThreadName = base.Columns["ThreadName"];
                this.columnContextID = base.Columns["ContextID"];
                this.columnUser = base.Columns["User"];
            }
            
            /// <summary>
            /// Adds the 24 columns in a fixed order, which is the order AddEntriesRow's ItemArray
            /// depends on. Five columns hold int values (Entry, LineNumber, LineColumnNumber,
            /// ProcessID, ThreadID and ContextID make six) and the rest hold strings, Date and Time
            /// included.
            /// </summary>
            private void InitClass() {
                this.columnEntry = new DataColumn("Entry", typeof(int), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnEntry);
                this.columnDate = new DataColumn("Date", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnDate);
                this.columnTime = new DataColumn("Time", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnTime);
                this.columnEventLevel = new DataColumn("EventLevel", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnEventLevel);
                this.columnEventTitle = new DataColumn("EventTitle", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnEventTitle);
                this.columnEventDescription = new DataColumn("EventDescription", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnEventDescription);
                this.columnErrorNumber = new DataColumn("ErrorNumber", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnErrorNumber);
                this.columnIsException = new DataColumn("IsException", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnIsException);
                this.columnExceptionName = new DataColumn("ExceptionName", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnExceptionName);
                this.columnExceptionMessage = new DataColumn("ExceptionMessage", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnExceptionMessage);
                this.columnFileName = new DataColumn("FileName", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnFileName);
                this.columnLineNumber = new DataColumn("LineNumber", typeof(int), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnLineNumber);
                this.columnLineColumnNumber = new DataColumn("LineColumnNumber", typeof(int), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnLineColumnNumber);
                this.columnObjectAccessType = new DataColumn("ObjectAccessType", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnObjectAccessType);
                this.columnItemName = new DataColumn("ItemName", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnItemName);
                this.columnType = new DataColumn("Type", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnType);
                this.columnAssembly = new DataColumn("Assembly", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnAssembly);
                this.columnMachine = new DataColumn("Machine", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnMachine);
                this.columnAppDomain = new DataColumn("AppDomain", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnAppDomain);
                this.columnProcessID = new DataColumn("ProcessID", typeof(int), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnProcessID);
                this.columnThreadID = new DataColumn("ThreadID", typeof(int), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnThreadID);
                this.columnThreadName = new DataColumn("ThreadName", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnThreadName);
                this.columnContextID = new DataColumn("ContextID", typeof(int), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnContextID);
                this.columnUser = new DataColumn("User", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnUser);
                // The true argument makes this unique constraint the table's primary key on Entry,
                // which is what lets FindByEntry work.
                this.Constraints.Add(new UniqueConstraint("Constraint1", new DataColumn[] {
                                this.columnEntry}, true));
                // No column accepts DBNull. A row added with any value left unset is therefore
                // rejected, and Entry must also be unique across the table.
                this.columnEntry.AllowDBNull = false;
                this.columnEntry.Unique = true;
                this.columnDate.AllowDBNull = false;
                this.columnTime.AllowDBNull = false;
                this.columnEventLevel.AllowDBNull = false;
                this.columnEventTitle.AllowDBNull = false;
                this.columnEventDescription.AllowDBNull = false;
                this.columnErrorNumber.AllowDBNull = false;
                this.columnIsException.AllowDBNull = false;
                this.columnExceptionName.AllowDBNull = false;
                this.columnExceptionMessage.AllowDBNull = false;
                this.columnFileName.AllowDBNull = false;
                this.columnLineNumber.AllowDBNull = false;
                this.columnLineColumnNumber.AllowDBNull = false;
                this.columnObjectAccessType.AllowDBNull = false;
                this.columnItemName.AllowDBNull = false;
                this.columnType.AllowDBNull = false;
                this.columnAssembly.AllowDBNull = false;
                this.columnMachine.AllowDBNull = false;
                this.columnAppDomain.AllowDBNull = false;
                this.columnProcessID.AllowDBNull = false;
                this.columnThreadID.AllowDBNull = false;
                this.columnThreadName.AllowDBNull = false;
                this.columnContextID.AllowDBNull = false;
                this.columnUser.AllowDBNull = false;
            }
            
            /// <summary>
            /// Returns a detached typed row. It has to be filled in and passed to AddEntriesRow
            /// before it is part of the table.
            /// </summary>
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public EntriesRow NewEntriesRow() {
                return ((EntriesRow)(this.NewRow()));
            }
            
            /// <summary>
            /// The base builds every new row through this override, which is why Rows only ever
            /// holds EntriesRow objects.
            /// </summary>
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            protected override DataRow NewRowFromBuilder(DataRowBuilder builder) {
                return new EntriesRow(builder);
            }
            
            /// <summary>
            /// Tells the base which row type this table uses, to match NewRowFromBuilder.
            /// </summary>
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            protected override global::System.Type GetRowType() {
                return typeof(EntriesRow);
            }
            
            /// <summary>
            /// The base is called first, so untyped RowChanged handlers run before the typed
            /// EntriesRowChanged handlers. The row in the event arguments is cast to EntriesRow.
            /// </summary>
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            protected override void OnRowChanged(DataRowChangeEventArgs e) {
                base.OnRowChanged(e);
                if ((this.EntriesRowChanged != null)) {
                    this.EntriesRowChanged(this, new EntriesRowChangeEvent(((EntriesRow)(e.Row)), e.Action));
                }
            }
            
            /// <summary>
            /// Same order as OnRowChanged: untyped RowChanging handlers run first, then
            /// EntriesRowChanging.
            /// </summary>
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            protected override void OnRowChanging(DataRowChangeEventArgs e) {
                base.OnRowChanging(e);
                if ((this.EntriesRowChanging != null)) {
                    this.EntriesRowChanging(this, new EntriesRowChangeEvent(((EntriesRow)(e.Row)), e.Action));
                }
            }
            
            /// <summary>
            /// Untyped RowDeleted handlers run first, then EntriesRowDeleted.
            /// </summary>
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            protected override void OnRowDeleted(DataRowChangeEventArgs e) {
                base.OnRowDeleted(e);
                if ((this.EntriesRowDeleted != null)) {
                    this.EntriesRowDeleted(this, new EntriesRowChangeEvent(((EntriesRow)(e.Row)), e.Action));
                }
            }
            
            /// <summary>
            /// Untyped RowDeleting handlers run first, then EntriesRowDeleting.
            /// </summary>
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            protected override void OnRowDeleting(DataRowChangeEventArgs e) {
                base.OnRowDeleting(e);
                if ((this.EntriesRowDeleting != null)) {
                    this.EntriesRowDeleting(this, new EntriesRowChangeEvent(((EntriesRow)(e.Row)), e.Action));
                }
            }
            
            /// <summary>
            /// Takes the given row out of Rows.
            /// </summary>
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public void RemoveEntriesRow(EntriesRow row) {
                this.Rows.Remove(row);
            }
            
            /// <summary>
            /// Schema provider for the table on its own. It adds the full DataSet schema to the
            /// set, then returns a type with two parts. The first is a sequence of zero or more
            /// elements from the XML Schema namespace, where decimal.MaxValue stands for unbounded.
            /// The second is at least one element from the DataSet diffgram namespace. Both are
            /// processed laxly.
            /// </summary>
            public static global::System.Xml.Schema.XmlSchemaComplexType GetTypedTableSchema(global::System.Xml.Schema.XmlSchemaSet xs) {
                global::System.Xml.Schema.XmlSchemaComplexType type = new global::System.Xml.Schema.XmlSchemaComplexType();
                global::System.Xml.Schema.XmlSchemaSequence sequence = new global::System.Xml.Schema.XmlSchemaSequence();
                EntriesDataSet ds = new EntriesDataSet();
                xs.Add(ds.GetSchemaSerializable());
                global::System.Xml.Schema.XmlSchemaAny any1 = new global::System.Xml.Schema.XmlSchemaAny();
                any1.Namespace = "http://www.w3.org/2001/XMLSchema";
                any1.MinOccurs = new decimal(0);
                any1.MaxOccurs = decimal.MaxValue;
                any1.ProcessContents = global::System.Xml.Schema.XmlSchemaContentProcessing.Lax;
                sequence.Items.Add(any1);
                global::System.Xml.Schema.XmlSchemaAny any2 = new global::System.Xml.Schema.XmlSchemaAny();
                any2.Namespace = "urn:schemas-microsoft-com:xml-diffgram-v1";
                any2.MinOccurs = new decimal(1);
                any2.ProcessContents = global::System.Xml.Schema.XmlSchemaContentProcessing.Lax;
                sequence.Items.Add(any2);
                // The two attributes have fixed values: the DataSet's namespace and the typed
                // table's name.
                global::System.Xml.Schema.XmlSchemaAttribute attribute1 = new global::System.Xml.Schema.XmlSchemaAttribute();
                attribute1.Name = "namespace";
                attribute1.FixedValue = ds.Namespace;
                type.Attributes.Add(attribute1);
                global::System.Xml.Schema.XmlSchemaAttribute attribute2 = new global::System.Xml.Schema.XmlSchemaAttribute();
                attribute2.Name = "tableTypeName";
                attribute2.FixedValue = "EntriesDataTable";
                type.Attributes.Add(attribute2);
                type.Particle = sequence;
                return type;
            }
        }
        
        /// <summary>
        ///Represents strongly named DataRow class.
        ///</summary>
        public class EntriesRow : DataRow {
            
            /// <summary>
            /// Cached when the row is built, so every property reads its columns from this row's
            /// own table.
            /// </summary>
            private EntriesDataTable tableEntries;
            
            /// <summary>
            /// Only the table creates rows, through NewRowFromBuilder, so the cast of Table to
            /// EntriesDataTable holds.
            /// </summary>
            internal EntriesRow(DataRowBuilder rb) : 
                    base(rb) {
                this.tableEntries = ((EntriesDataTable)(this.Table));
            }
            
            /// <summary>
            /// Reads and writes go through the column field that the table has cached. Setting a
            /// value that another row in the table already holds for Entry violates the primary
            /// key.
            /// </summary>
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public int Entry {
                get {
                    return ((int)(this[this.tableEntries.EntryColumn]));
                }
                set {
                    this[this.tableEntries.EntryColumn] = value;
                }
            }
            
            /// <summary>
            /// Date is kept as a string, not as a DateTime.
            /// </summary>
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public string Date {
                get {
                    return ((string)(this[this.tableEntries.DateColumn]));
                }
                set {
                    this[this.tableEntries.DateColumn] = value;
                }
            }
            
            /// <summary>
            /// Time is kept as a string, separately from Date.
            /// </summary>
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public string Time {
                get {
                    return ((string)(this[this.tableEntries.TimeColumn]));
                }
                set {
                    this[this.tableEntries.TimeColumn] = value;
                }
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public string EventLevel {
                get {
                    return ((string)(this[this.tableEntries.EventLevelColumn]));
                }
                set {
                    this[this.tableEntries.EventLevelColumn] = value;
                }
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public string EventTitle {
                get {
                    return ((string)(this[this.tableEntries.EventTitleColumn]));
                }
                set {
                    this[this.tableEntries.EventTitleColumn] = value;
                }
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public string EventDescription {
                get {
                    return ((string)(this[this.tableEntries.EventDescriptionColumn]));
                }
                set {
                    this[this.tableEntries.EventDescriptionColumn] = value;
                }
            }
            
            /// <summary>
            /// ErrorNumber is kept as a string, not as a number.
            /// </summary>
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public string ErrorNumber {
                get {
                    return ((string)(this[this.tableEntries.ErrorNumberColumn]));
                }
                set {
                    this[this.tableEntries.ErrorNumberColumn] = value;
                }
            }
            
            /// <summary>
            /// IsException is kept as a string, not as a bool.
            /// </summary>
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public string IsException {
                get {
                    return ((string)(this[this.tableEntries.IsExceptionColumn]));
                }
                set {
                    this[this.tableEntries.IsExceptionColumn] = value;
                }
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public string ExceptionName {
                get {
                    return ((string)(this[this.tableEntries.ExceptionNameColumn]));
                }
                set {
                    this[this.tableEntries.ExceptionNameColumn] = value;
                }
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public string ExceptionMessage {
                get {
                    return ((string)(this[this.tableEntries.ExceptionMessageColumn]));
                }
                set {
                    this[this.tableEntries.ExceptionMessageColumn] = value;
                }
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public string FileName {
                get {
                    return ((string)(this[this.tableEntries.FileNameColumn]));
                }
                set {
                    this[this.tableEntries.FileNameColumn] = value;
                }
            }
            
            /// <summary>
            /// The getter casts to int, so a value that is not an int, such as DBNull, makes the
            /// cast throw.
            /// </summary>
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public int LineNumber {
                get {
                    return ((int)(this[this.tableEntries.LineNumberColumn]));
                }
                set {
                    this[this.tableEntries.LineNumberColumn] = value;
                }
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public int LineColumnNumber {
                get {
                    return ((int)(this[this.tableEntries.LineColumnNumberColumn]));
                }
                set {
                    this[this.tableEntries.LineColumnNumberColumn] = value;
                }
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public string ObjectAccessType {
                get {
                    return ((string)(this[this.tableEntries.ObjectAccessTypeColumn]));
                }
                set {
                    this[this.tableEntries.ObjectAccessTypeColumn] = value;
                }
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public string ItemName {
                get {
                    return ((string)(this[this.tableEntries.ItemNameColumn]));
                }
                set {
                    this[this.tableEntries.ItemNameColumn] = value;
                }
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public string Type {
                get {
                    return ((string)(this[this.tableEntries.TypeColumn]));
                }
                set {
                    this[this.tableEntries.TypeColumn] = value;
                }
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public string Assembly {
                get {
                    return ((string)(this[this.tableEntries.AssemblyColumn]));
                }
                set {
                    this[this.tableEntries.AssemblyColumn] = value;
                }
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public string Machine {
                get {
                    return ((string)(this[this.tableEntries.MachineColumn]));
                }
                set {
                    this[this.tableEntries.MachineColumn] = value;
                }
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public string AppDomain {
                get {
                    return ((string)(this[this.tableEntries.AppDomainColumn]));
                }
                set {
                    this[this.tableEntries.AppDomainColumn] = value;
                }
            }
            
            /// <summary>
            /// Like LineNumber, read back with an int cast.
            /// </summary>
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public int ProcessID {
                get {
                    return ((int)(this[this.tableEntries.ProcessIDColumn]));
                }
                set {
                    this[this.tableEntries.ProcessIDColumn] = value;
                }
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public int ThreadID {
                get {
                    return ((int)(this[this.tableEntries.ThreadIDColumn]));
                }
                set {
                    this[this.tableEntries.ThreadIDColumn] = value;
                }
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public string ThreadName {
                get {
                    return ((string)(this[this.tableEntries.ThreadNameColumn]));
                }
                set {
                    this[this.tableEntries.ThreadNameColumn] = value;
                }
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public int ContextID {
                get {
                    return ((int)(this[this.tableEntries.ContextIDColumn]));
                }
                set {
                    this[this.tableEntries.ContextIDColumn] = value;
                }
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public string User {
                get {
                    return ((string)(this[this.tableEntries.UserColumn]));
                }
                set {
                    this[this.tableEntries.UserColumn] = value;
                }
            }
        }
        
        /// <summary>
        ///Row event argument class
        ///</summary>
        public class EntriesRowChangeEvent : global::System.EventArgs {
            
            /// <summary>
            /// Row and action are captured once in the constructor and exposed read-only.
            /// </summary>
            private EntriesRow eventRow;

            private DataRowAction eventAction;
            
            /// <summary>
            /// Built by the table's On* overrides, with the row already cast to EntriesRow.
            /// </summary>
            public EntriesRowChangeEvent(EntriesRow row, DataRowAction action) {
                this.eventRow = row;
                this.eventAction = action;
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public EntriesRow Row {
                get {
                    return this.eventRow;
                }
            }
            
            /// <summary>
            /// The DataRowAction the base reported for the change, such as Add, Change or Delete.
            /// </summary>
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public DataRowAction Action {
                get {
                    return this.eventAction;
                }
            }
        }
    }
}

#pragma warning restore 1591
