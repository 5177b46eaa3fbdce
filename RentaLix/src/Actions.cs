using Com.Zebra.Rfid.Api3;

namespace RentaLix
{
    /// <summary>
    /// This class is used to manage reader Operations like Inventory, Locate etc.
    /// </summary>
    public class Actions
    {
        AppEngineAndroid appEngineAndroid;
        int id;
        private TagLocate tagLocate;
        private Inventory inventory;
        internal Actions(AppEngineAndroid appEngineAndroid)
        {
            this.appEngineAndroid=appEngineAndroid;
            tagLocate = new TagLocate(appEngineAndroid);
            inventory = new Inventory(appEngineAndroid);
        }

        /// <summary>
        /// To access Inventory operations
        /// </summary>
        public Inventory Inventory
        {
            get
            {
                return inventory;
            }
        }

        /// <summary>
        /// To access tag locate operations
        /// </summary>
        public TagLocate TagLocate
        {
            get
            {
                return tagLocate;
            }
        }
    }
}
