// Callers in every namespace write BackgroundWorkHelper.BackgroundWorkStarter; this names the
// namespace for the whole core.
global using BackgroundWorkHelper = AldeLin.Utils.BackgroundWorkHelper;
