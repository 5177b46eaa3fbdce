/*
 * Runs the offline executor against a real SQLite database in a per-test temporary folder. The
 * constructor builds the platform by reflection, defines three offline pages (Item, Bin, Line),
 * creates their tables and installs a session holding that database and configuration; Dispose
 * closes the database and removes the folder. Tests create cards through
 * OfflineLogicExecutor.Create, change them through Update or ModifyCard, and check the stored card
 * and change log read back from the same database. CreateLineOnABin wires the Line page's relation
 * operations and lookups to a Bin card, and Update builds change log items for
 * OptimizeNotUploadNeeded.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using AldeLin.Card;
using AldeLin.Database;
using AldeLin.Login;
using AldeLin.Model;
using AldeLin.Model.Configuration;
using AldeLin.Offline;
using AldeLin.Utils;
using Xunit;

namespace AldeLin.Tests.Core
{
    /// <summary>
    /// The offline executor on an offline page without script, storing through AldeLin.X's SQLite
    /// database manager as the platform joins it.
    /// </summary>
    public class OfflineLogicExecutorTests : IDisposable
    {
        /// <summary>
        /// xUnit makes a new instance for each test, so the Guid gives every test its own folder
        /// and database file.
        /// </summary>
        private readonly string _Dir = Path.Combine(Path.GetTempPath(), "aldelin-offline-" + Guid.NewGuid().ToString("N"));
        private readonly Page _Page = new Page("Item") { Type = PageType.Offline };
        private readonly Page _Bin = new Page("Bin") { Type = PageType.Offline };
        private readonly Page _Line = new Page("Line") { Type = PageType.Offline };
        private readonly IDatabaseManager _Db;

        /// <summary>
        /// Gives the session singleton the database and configuration that the constructor builds.
        /// </summary>
        private class Session : SessionManager
        {
            public Session(IDatabaseManager db, Configuration configuration) { DatabaseManager = db; Configuration = configuration; }
        }

        public OfflineLogicExecutorTests()
        {
            Directory.CreateDirectory(_Dir);
            // Handles calls on both file helpers. GetDbFilePath and GetFullPath put their first
            // argument under _Dir, so the database file lands in the test folder. IsDirecoryExists
            // answers true and every other call returns null.
            Func<MethodInfo, object[], object> files = (m, a) =>
                m.Name == "GetDbFilePath" || m.Name == "GetFullPath" ? Path.Combine(_Dir, (string)a[0]) : m.Name == "IsDirecoryExists" ? (object)true : null;
            // Create's parameters are matched by name against the given dictionary. Any other
            // parameter gets its type's default (a zeroed value type or null), so renaming a
            // parameter in that dictionary silently passes a default.
            var create = typeof(MNPlatform).GetMethod("Create");
            var given = new Dictionary<string, object>
            {
                { "platformBehavior", new MNPlatformBehavior(() => false, false, false, false, false, false, PagingType.Single, null, Barcode.BarcodeScannerMode.Off,
                    false, false, false, false, false, false, false, false, false, false, false, false, true) },
                { "createDatabaseManagerFunc", (Func<DatabaseType, LoginConfiguration, IDatabaseManager>)((type, login) => DatabaseManager.Create(type, login)) },
                { "systemFileHelper", NullView.Create<ISystemFileHelper>(out _, files) },
                { "createFileHelper", (Func<LoginConfiguration, IFileHelper>)(login => NullView.Create<IFileHelper>(out _, files)) },
                { "createSessionManagerInstanceHandler", (Func<ISingletonInstance<SessionManager>>)(() => new SimpleSingletonInstance<SessionManager>()) }
            };
            create.Invoke(null, create.GetParameters().Select(p => given.ContainsKey(p.Name) ? given[p.Name]
                : (p.ParameterType.IsValueType ? Activator.CreateInstance(p.ParameterType) : null)).ToArray());

            // No is the Item page's key. Index follows the order in which the fields are added.
            _Page.AddField(new Field { Name = "No", Type = FieldType.Code, IsKeyField = true, Index = 0, DataLength = 20, AllRelations = new Dictionary<int, Relation>() });
            _Page.AddField(new Field { Name = "Description", Type = FieldType.Text, Index = 1, DataLength = 50, AllRelations = new Dictionary<int, Relation>() });
            // Index = page.Fields.Count numbers each page's fields in the order they are added.
            // For Bin that gives Code 0, Inventory 1 and Available 2. Only fields named Code or No
            // become key fields.
            foreach (var (page, name, type) in new[] { (_Bin, "Code", FieldType.Code), (_Bin, "Inventory", FieldType.Decimal), (_Bin, "Available", FieldType.Decimal), (_Line, "No", FieldType.Code),
                (_Line, "Bin", FieldType.Code), (_Line, "QtyToShip", FieldType.Decimal), (_Line, "QtyToInvoice", FieldType.Decimal), (_Line, "Quantity", FieldType.Decimal),
                (_Line, "Location", FieldType.Code), (_Line, "Zone", FieldType.Code) })
                page.AddField(new Field { Name = name, Type = type, IsKeyField = name == "Code" || name == "No", Index = page.Fields.Count, DataLength = 20, AllRelations = new Dictionary<int, Relation>() });
            // The login configuration is empty. The file paths come from the handler above.
            _Db = MNPlatform.Inst.CreateDatabaseManager(DatabaseType.Live1, new LoginConfiguration());
            // Every page's table has to exist before any card is created or read.
            _Db.CreateTableForCards(new[] { _Page, _Bin, _Line });
            // The session singleton keeps the handler of the first platform made in this process.
            var sessions = (ISingletonInstance<SessionManager>)typeof(SessionManager).GetField("_InstanceHandler", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
            // The tests run one at a time because this singleton is static.
            sessions.Instance = new Session(_Db, new Configuration(new List<Page> { _Page, _Bin, _Line }, null));
        }

        public void Dispose()
        {
            // The database is closed before its folder is deleted recursively.
            _Db.CloseDb();
            if (Directory.Exists(_Dir)) Directory.Delete(_Dir, true);
        }

        [Fact]
        public void CreateAndUpdate_StoreTheCard_AndRecordEachChangeInTheChangeLog()
        {
            var newCard = CardCreator.CreateOfflineCard(_Page, new List<FilterCriteria>(), null);
            newCard.GetCardItemByField("No").SetTextReal("1000");
            // The card the executor returns is the stored one, and later edits are made on it.
            var card = new OfflineLogicExecutor(null).Create(newCard, null, null, out _).Current.Card;
            card.GetCardItemByField("Description").SetTextReal("Bolt M6");

            // One Update on a card that already exists is expected to report a single Update
            // modification.
            var result = new OfflineLogicExecutor(null).Update(card, null, null);

            Assert.Equal(new[] { CardModificationType.Update }, result.Current.Types);
            // Reads the card back from the database, not from memory, so the check covers what was
            // stored.
            var stored = _Db.GetCard(_Page, card.OfflineCardId, true).CreateCard(_Page, _Page);
            Assert.Equal("Bolt M6", stored.GetCardItemByField("Description").ValueModified.GetReal());
            // The log keeps the creation and then the update in order, so log[1] is the update
            // holding the new Description.
            var log = _Db.GetChangeLogItems(_Page.Name, card.OfflineCardId, UploadNeededType.All, true);
            Assert.Equal(new[] { CLType.Creation, CLType.Update }, log.Select(l => l.Type));
            Assert.Equal("Bolt M6", log[1].ModifiedValues.Single(v => v.FieldName == "Description").NewValue);
        }

        [Fact]
        public void ABatchThatOpensWithAnOnOpenCall_StoresTheUpdateAfterIt_AsTheCurrentCard()
        {
            var newCard = CardCreator.CreateOfflineCard(_Page, new List<FilterCriteria>(), null);
            newCard.GetCardItemByField("No").SetTextReal("1000");
            var card = new OfflineLogicExecutor(null).Create(newCard, null, null, out _).Current.Card;
            // The page's open function is recorded first; it adds no card to the result.
            var items = new ChangeLogItems(card, CLType.OnOpen, true, null, null, null, false, null);
            card.GetCardItemByField("Description").SetTextReal("Bolt M6");
            // The update goes into the same batch after the OnOpen entry, so the batch holds two
            // entries.
            items.Add(card, CLType.Update, true, false, null);

            // Only the update shows as the current card. The OnOpen entry adds nothing to Current
            // or Others.
            var data = _Db.ModifyCard(items, DateTime.Now, null, false);

            Assert.Equal(new[] { CardModificationType.Update }, data.Current.Types);
            Assert.Empty(data.Others);
        }

        /// <summary>
        /// Sets each field's real text in order and then creates the card through the executor,
        /// returning the stored card.
        /// </summary>
        private Card.Card CreateCard(Page page, params (string field, string value)[] values)
        {
            var card = CardCreator.CreateOfflineCard(page, new List<FilterCriteria>(), null);
            foreach (var (field, value) in values) card.GetCardItemByField(field).SetTextReal(value);
            return new OfflineLogicExecutor(null).Create(card, null, null, out _).Current.Card;
        }

        /// <summary>
        /// A line's Quantity takes its Qty. to Ship and its Qty. to Invoice by lookups and moves its bin's Inventory (100)
        /// by a subtraction and its Available (100) by a negative adjustment; the line is created on the bin with a Quantity of 5.
        /// </summary>
        private Card.Card CreateLineOnABin(out Func<double?> inventory, out Func<double?> available)
        {
            Field Of(Page page, string name) => page.GetFieldByName(name);
            // Index 0 of the Line's Bin relation points at the Bin page. Creating a line with
            // Quantity 5 is expected to take Inventory from 100 to 105 and Available from 100 to
            // 95.
            _Line.GetFieldByName("Bin").AllRelations[0] = new Relation { RelatedPage = _Bin, RelatedPgCodeField = Of(_Bin, "Code"), RelatedPgDescField = Of(_Bin, "Code"),
                Conditions = new List<Condition>(), Filters = new List<Filter>(),
                Operations = new List<Operation> { new Operation { Type = OperationType.Subtraction, SourceField = Of(_Line, "Quantity"), DestField = Of(_Bin, "Inventory") },
                    new Operation { Type = OperationType.NegAdjmt, SourceField = Of(_Line, "Quantity"), DestField = Of(_Bin, "Available") } } };
            // Each lookup pairs Quantity with one of the two quantity fields. The test below
            // relies on an edit of either field reaching Quantity again.
            foreach (var from in new[] { "QtyToShip", "QtyToInvoice" })
                _Line.Operations.Add(new Operation { Type = OperationType.TransferFieldsLookup, FilterType = FilterType.Field, SourceField = Of(_Line, "Quantity"), DestField = Of(_Line, from) });
            // The bin is the first card created in this test's fresh database, so Stored reads it
            // as OfflineCardId 1.
            CreateCard(_Bin, ("Code", "B1"), ("Inventory", "100"), ("Available", "100"));
            Func<double?> Stored(string name) => () => _Db.GetCard(_Bin, new OfflineCardId(1), true).CreateCard(_Bin, _Bin).GetCardItemByField(name).GetDouble();
            inventory = Stored("Inventory");
            available = Stored("Available");
            // Creating the line with Quantity 5 applies both bin operations once.
            return CreateCard(_Line, ("No", "L1"), ("Bin", "B1"), ("Quantity", "5"));
        }

        [Fact]
        public void ALineCreatedOnABinWithAQuantity_MovesTheBinByThatQuantityOnce()
        {
            CreateLineOnABin(out var inventory, out var available);

            // 100 + 5 = 105 and 100 − 5 = 95. A second application would give 110 and 90.
            Assert.Equal(105, inventory());
            Assert.Equal(95, available());
        }

        /// <summary>Each field edited on the line reaches the Quantity again; the bin moves by the whole change only.</summary>
        [Theory]
        [InlineData("QtyToShip", "Quantity")]
        [InlineData("QtyToShip", "QtyToInvoice", "Quantity")]
        public void AQuantityChangedAgainInOneUpdate_MovesTheRelatedStockByTheWholeChangeOnly(params string[] edited)
        {
            var line = CreateLineOnABin(out var inventory, out _);
            // The bin's Inventory after the line's creation is 105.
            double? before = inventory();

            // 5 to 10 (Qty. to Ship), 12 (Qty. to Invoice), then 8 (the Quantity itself): the bin ends 3 up
            var values = new Dictionary<string, string> { { "QtyToShip", "10" }, { "QtyToInvoice", "12" }, { "Quantity", "8" } };
            // Fields are edited in the order the case lists them, and the Quantity value of 8 is
            // always applied last.
            foreach (var field in edited) line.GetCardItemByField(field).SetTextReal(values[field]);
            new OfflineLogicExecutor(null).Update(line, null, null);

            // Quantity goes from 5 to 8, so Inventory must end at 105 + 3 = 108, not 105 + 5 + 2 +
            // 4 − 4 or any other sum of intermediate steps.
            Assert.Equal("8", line.GetCardItemByField("Quantity").ValueModified.GetReal());
            Assert.Equal(before + 3, inventory());
        }

        [Fact]
        public void ALocationChanged_ClearsEachRelationFieldWhoseConditionReadsIt_PastOneAlreadyEmpty()
        {
            // Bin and Zone are each valid only while Location is WHITE.
            foreach (var name in new[] { "Bin", "Zone" })
                _Line.GetFieldByName(name).AllRelations[0] = new Relation { RelatedPage = _Bin, RelatedPgCodeField = _Bin.GetFieldByName("Code"), RelatedPgDescField = _Bin.GetFieldByName("Code"),
                    Conditions = new List<Condition> { new Condition { SourceField = _Line.GetFieldByName("Location"), FilterType = FilterType.Const, FilterValue = "WHITE" } },
                    Filters = new List<Filter>(), Operations = new List<Operation>() };
            // The line is created without a Bin, so that field starts empty before Zone is
            // reached.
            var line = CreateCard(_Line, ("No", "L1"), ("Location", "WHITE"), ("Zone", "PICK"));

            // Changing to BLUE breaks the condition of both relations.
            line.GetCardItemByField("Location").SetTextReal("BLUE");
            new OfflineLogicExecutor(null).Update(line, null, null);

            // The Bin before it is empty already; the Zone chosen for the old location goes all the same
            Assert.Equal("", line.GetCardItemByField("Zone").ValueModified.GetRealNullable() ?? "");
        }

        /// <summary>
        /// Builds a not-yet-synchronized update of card cardId on the Item page. The same upload
        /// flag is set on every modified value.
        /// </summary>
        private static ChangeLogItem Update(int cardId, bool uploadNeeded, params (string field, string from, string to)[] values)
        {
            return new ChangeLogItem
            {
                PageName = "Item",
                CardId = new OfflineCardId(cardId),
                Type = CLType.Update,
                Status = CLStatus.NotSynchronized,
                ModifiedValues = values.Select(v => new ChangeLogModifiedValue { FieldName = v.field, OriginalValue = v.from, NewValue = v.to, IsUploadNeeded = uploadNeeded })
                    .ToList<ChangeLogModifiedValue>()
            };
        }

        [Fact]
        public void OptimizeNotUploadNeeded_FoldsLocalUpdatesOfACardIntoTheLaterOne_AndKeepsUploadedOnes()
        {
            // first and second are local updates of card 1, other belongs to card 2, and uploaded
            // is card 1's update that still has to be uploaded.
            var first = Update(1, false, ("Qty", "1", "2"), ("Price", "5", "6"));
            var other = Update(2, false, ("Qty", "7", "8"));
            var second = Update(1, false, ("Qty", "2", "3"));
            var uploaded = Update(1, true, ("Qty", "3", "4"));
            var items = new List<ChangeLogItem> { first, other, second, uploaded };

            // The call is expected to remove first and fold it into second, which is later in the
            // list. It leaves other and uploaded where they are.
            OfflineLogicExecutor.OptimizeNotUploadNeeded<ChangeLogItem, ChangeLogModifiedValue>(items);

            Assert.Equal(new[] { other, second, uploaded }, items);
            var qty = second.ModifiedValues.Single(v => v.FieldName == "Qty");
            // The folded Qty keeps the original value 1 from first and the new value 3 from
            // second.
            Assert.Equal(("1", "3"), (qty.OriginalValue, qty.NewValue));
            // Price was only changed in first and is carried into second with its new value 6.
            Assert.Equal("6", second.ModifiedValues.Single(v => v.FieldName == "Price").NewValue);
        }
    }
}
