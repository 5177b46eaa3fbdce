using AldeLin.Login;
using AldeLin.Tests.X;
using AldeLin.Utils;
using Xunit;

namespace AldeLin.Tests.Core
{
    /// <summary>
    /// The rules the login configurations job rests on: the name checks of the store, and the comparison that
    /// tells a rename from changed login parameters.
    /// </summary>
    public class LoginConfigurationTests
    {
        public LoginConfigurationTests()
        {
            // the Xamarin layer's platform on a fresh folder, with the default behaviour of the core's tests
            TestPlatform.Create();
            var behavior = MNPlatform.Inst.PlatformBehavior;
            PlatformX.Create();
            typeof(MNPlatform).GetProperty("PlatformBehavior").SetValue(MNPlatform.Inst, behavior);
            LoginConfigurationManager.Instance.Load();
        }

        private static LoginConfiguration Config(string name)
        {
            return new LoginConfiguration { ConfigurationName = name, Server = "127.0.0.1:7047", Instance = "ERP", Company = "ACME", Username = "ADMIN", Password = "Admin#2026" };
        }

        [Fact]
        public void ABlankNameIsRefused()
        {
            Assert.Throws<EmptyConfigurationNameException>(() => LoginConfigurationManager.Instance.Add(Config("  "), "", "  "));
        }

        [Fact]
        public void ANameTakenInAnotherCaseOrAsTheSameFolderIsRefused()
        {
            LoginConfigurationManager.Instance.Add(Config("Main store"), "", "Main store");
            LoginConfigurationManager.Instance.Add(Config("North_South"), "", "North_South");

            Assert.Throws<AlreadyExistsException>(() => LoginConfigurationManager.Instance.CheckName(" MAIN STORE "));
            // '/' cannot be in a folder name: both names would keep their files in "North_South"
            Assert.Throws<AlreadyExistsException>(() => LoginConfigurationManager.Instance.CheckName("North/South"));
            Assert.Equal("Main store 2", LoginConfigurationManager.Instance.CheckName("Main store 2"));
        }

        [Fact]
        public void ANameWithoutInvalidCharactersIsRefusedWhereAnotherNameTakesItsFolder()
        {
            LoginConfigurationManager.Instance.Add(Config("East/West"), "", "East/West");

            // "East/West" keeps its files in "East_West", so a new "East_West" would share that folder
            Assert.Throws<AlreadyExistsException>(() => LoginConfigurationManager.Instance.CheckName("East_West"));
        }

        [Fact]
        public void AConfigurationAddedUnderAnotherNameIsReadBackUnderThatName()
        {
            LoginConfigurationManager.Instance.Add(Config("Draft"), "", "Warehouse");
            LoginConfigurationManager.Instance.Load();

            Assert.Equal("Warehouse", LoginConfigurationManager.Instance.Get("Warehouse")?.ConfigurationName);
        }

        [Fact]
        public void AStoredConfigurationReadBackAndRenamedDiffersOnlyInItsName()
        {
            var stored = Config("Before");
            LoginConfigurationManager.Instance.Add(stored, "", "Before");
            LoginConfigurationManager.Instance.Load();
            // what the editor gives back after the server's check of a plain login: no O365 user (null, stored as "")
            var edited = new LoginConfiguration(LoginConfigurationManager.Instance.Get("Before")) { ConfigurationName = "After", O365UserID = null, O365User = null };

            Assert.True(LoginConfigurationManager.Instance.Get("Before").Equals(edited, false));
            Assert.False(LoginConfigurationManager.Instance.Get("Before").Equals(edited, true));
            edited.Instance = "ERP2";
            Assert.False(LoginConfigurationManager.Instance.Get("Before").Equals(edited, false));
        }
    }
}
