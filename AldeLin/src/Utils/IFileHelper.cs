/*
 * Resolves file and directory paths: configuration, temp and icon folders, page and field images,
 * printing and script templates, logos, schema and metadata files, signatures, and files inside
 * login configuration directories. List getters come in three shapes: all files, files for one
 * page or field, and the same with an extra path list.
 */
using System.Collections.Generic;
using AldeLin.Login;
using AldeLin.Model.Configuration;

namespace AldeLin.Utils
{
    public interface IFileHelper
    {
        void Init();
        string GetConfigDirectory();
        string GetCurrentConfigDirectory();
        string GetTempDirectory();
        string GetIconsDirectory();

        /// <summary>
        /// Takes size, the r, g, b color bytes and isSvg alongside the name, like the sized page
        /// and field overloads.
        /// </summary>
        string GetAppImagePath(string name, int size, byte r, byte g, byte b, bool isSvg);

        string[] GetTempDirectories();

        /// <summary>
        /// Overloads go from Page and Field objects, optionally with isSvg, to names with a
        /// version, optionally adding size and color bytes.
        /// </summary>
        string GetFieldImagePath(Page page, Field field);
        string GetFieldImagePath(Page page, Field field, bool isSvg);
        string GetFieldImagePath(string pageName, string fieldName, int version);
        string GetFieldImagePath(string pageName, string fieldName, int version, int size, byte r, byte g, byte b);

        string GetPageImagePath(Page page);
        string GetPageImagePath(Page page, bool isSvg);
        string GetPageImagePath(string name, int version);
        string GetPageImagePath(string name, int version, int size, byte r, byte g, byte b);

        List<string> GetPageImages(Page page);
        List<string> GetPageImages(Page page, List<string> imagePathes);
        List<string> GetPageImages();

        List<string> GetFieldImages(Page page, Field field);
        List<string> GetFieldImages(Page page, Field field, List<string> imagePathes);
        List<string> GetFieldImages();

        List<string> GetPrintingTemplates();
        List<string> GetPrintingTemplates(Page page, Field field);
        List<string> GetPrintingTemplates(Page page, Field field, List<string> templatePathes);
        string GetPrintingTemplatePath(Page page, Field field);
        string GetPrintingTemplateTempPath();

        /// <summary>
        /// Logo paths are listed for all sizes or one LogoSize; GetLogoImageInfos goes the other
        /// way, reading size and version out of a file name.
        /// </summary>
        List<string> GetLogoImagePathes();
        List<string> GetLogoImagePathes(LogoSize size);
        string GetLogoImagePath(LogoSize size, int version, bool isSvg);
        /// <summary>
        /// Unlike the page and field getters, size is nullable here, and GetLogoImageName takes the
        /// same arguments but gives a name instead of a path.
        /// </summary>
        string GetLogoImagePath(LogoSize logoSize, int version, int? size, byte r, byte g, byte b, bool isSvg);
        string GetLogoImageName(LogoSize logoSize, int version, int? size, byte r, byte g, byte b, bool isSvg);
        void GetLogoImageInfos(string fileName, out LogoSize size, out int version);

        string GetScriptTemplatePath(Page page);
        string GetScriptTemplatePath(string name, int version);
        List<string> GetScriptTemplates(Page page);
        List<string> GetScriptTemplates(Page page, List<string> templatePathes);
        List<string> GetScriptTemplates();

        /// <summary>
        /// Three global script template paths: the whole template, the part without DoWork, and the
        /// DoWork file.
        /// </summary>
        string GetGlobalScriptTemplatePath();
        string GetGlobalScriptTemplateWithoutDoWorkFilePath();
        string GetGlobalScriptTemplateDoWorkFilePath();

        string GetSchemaFilePath(SchemaFileType type, string ext);
        string GetMetadataInfoFilePath();
        string GetSignaturePath(string tagName, Page page, string fieldName);

        /// <summary>
        /// Temp helpers give a path, one with a chosen extension, one with a chosen file name, and
        /// a new directory.
        /// </summary>
        string GetTempFilePath();
        string GetTempFilePathWithExt(string ext);
        string GetTempFilePathWithFileName(string name);
        string CreateTempDir();

        //login config specific
        string GetNavPanelFilePathInLoginConfigDir();
        string GetFavoritesFilePathInLoginConfigDir();
        string GetSavedFiltersFilePathInLoginConfigDir();
        string GetLastUsedFilterFilePathInLoginConfigDir();
        string GetShortcutSettingsFilePathInLoginConfigDir();
        string GetLoginSettingDbFilePathInLoginConfigDir();
        string GetServerFiltersFilePathInLoginConfigDir();
        string GetActiveLiveDbIdPath();
        string GetDbFilePath(string fileName);

        //login config unspecific
        string GetCurrentLoginConfigDir();
        /// <summary>
        /// The login configuration directory is looked up from a LoginConfiguration object or from
        /// its name.
        /// </summary>
        string GetLoginConfigDir(LoginConfiguration config);
        string GetLoginConfigDir(string configName);
        string GetPathInCurrentLoginConfigDir(string fileName);
        string GetOfflineDir();
        string GetExportDir();

        string GetExportConfigDir();

        string GetCardImagesDir();
        string GetShowHideFieldFilePathInLoginConfigDir();
        string GetReadCardIdentifiersFilePathInLoginConfigDir();
        string GetIconPathesFilePath();
    }
}
