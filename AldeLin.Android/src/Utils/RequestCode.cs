/*
 * Activity request codes are kept in one place so results can be told apart; PermissionManager
 * opens app settings with SHOW_APP_SETTINGS.
 */
namespace AldeLin.Utils
{
    public static class RequestCode
    {
        public static int PAGES_VIEW = 41;
        public static int BARCODE = 42;
        public static int BLOB = 43;
        public static int SHOW_APP_SETTINGS = 1000;        
        public static int CHOOSE_CONTACT = 1002;
        public static int BLOB_UPLOAD = 1004;
        public static int BLOB_UPLOAD_CAMERA = 1008;
    }
}
