/*
 * Sets up the platform with PlatformX, creates the card table for a one-page configuration,
 * inserts one card and reads it back, checking its values and that the SQLite file is at the
 * login's database path.
 */
using System.IO;
using System.Linq;
using AldeLin.Card;
using AldeLin.Database;
using AldeLin.Login;
using AldeLin.Model;
using AldeLin.Model.Configuration;
using AldeLin.Utils;
using Xunit;

namespace AldeLin.Tests.X
{
    public class DatabaseManagerTests
    {
        [Fact]
        public void KeepsACardOfAConfiguredPageInTheLoginsSQLiteDatabase()
        {
            ISystemFileHelper files = PlatformX.Create();
            var loginConfig = new LoginConfiguration { ConfigurationName = "Demo", Username = "u" };
            IFileHelper fileHelper = MNPlatform.Inst.CreateFileHelper(loginConfig);
            // The login's folder exists once the login has been set up.
            files.CreateDirectory(fileHelper.GetCurrentLoginConfigDir());
            var page = new Page("Customer") { ObjectID = 21 };
            page.Fields.Add(new Field { Name = "No", Index = 0, Type = FieldType.Code, IsKeyField = true });
            page.Fields.Add(new Field { Name = "Name", Index = 1, Type = FieldType.Text });
            // The two values line up with the fields' Index 0 and 1.
            var item = new DataItem("KEY-C001", 2);
            item.Values[0] = "C001";
            item.Values[1] = "Adatum";

            // The table is created before the insert and the read, all through one manager for the
            // login.
            IDatabaseManager db = MNPlatform.Inst.CreateDatabaseManager(DatabaseType.Live1, loginConfig);
            db.CreateTableForCards(new[] { page });
            db.InsertData(new Data(new[] { item }, null), page, true);
            Data read = db.GetData(page, new OfflineCardId(0), 10);

            Assert.Equal(new[] { "C001", "Adatum" }, read.Items.Single().Values);
            // GetFullPath turns the login-relative database path into the path checked on disk.
            Assert.True(File.Exists(files.GetFullPath(fileHelper.GetDbFilePath("AldeLin.sqlite"))));
        }
    }
}
