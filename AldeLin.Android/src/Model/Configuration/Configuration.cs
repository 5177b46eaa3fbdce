/*
 * Configuration vocabulary as one-line enums. It covers message box kinds and buttons, the
 * background sync mode, filter and comparison kinds, field classes and types, field-control item
 * kinds, workflow field visibility and stage actions. None of these members sets a value, so each
 * starts at 0 and counts up in declaration order.
 */
using AldeLin.Barcode;
using AldeLin.Model.Card;
using AldeLin.Model.MainMenu;
using AldeLin.Navigation;
using AldeLin.Network.WebServcie_NS;
using AldeLin.Model.HelperSetup;
using AldeLin.Utils;
using AldeLin.Model.ShowOption;
using AldeLin.Model.Filter;
using AldeLin.Model.Sort;
using AldeLin.List.Layout;
using AldeLin.Synchronization;
using AldeLin.Offline;
using AldeLin.MainDB;

namespace AldeLin.Model.Configuration
{
	public enum FCMessageBoxType           { Ok, OkCancel, YesNo, YesNoCancel }
	/// <summary>
	/// Ok is 0, so an unset button variable reads as Ok.
	/// </summary>
	public enum FCMessageBoxButton         { Ok, Cancel, Yes, No }
	public enum BackgroundSyncClientType   { ByClient, On, Off, OnByAutoOnlineOffline }
	public enum FilterType                 { Field, Filter, Const }
	public enum OperationType              { PosAdjmt, NegAdjmt, TransferFieldsCreating, TransferFieldsLookup, Multiplication, TransferFieldsMin, TransferFieldsMax, TransferFieldsAvg, TransferFieldsSum, TransferFieldsCount, Modification }
	public enum ComparisonType             { Equal, NotEqual, Greater, GreaterOrEqual, Less, LessOrEqual }
	public enum FieldClass                 { Normal, FlowField, FlowFilter }
	/// <summary>
	/// None is the last member (10), so default(FieldType) is Text, not None. Code that wants "no
	/// type" must assign None explicitly.
	/// </summary>
	public enum FieldType                  { Text, Code, Integer, Decimal, Date, Boolean, Blob, Option, DateTime, Time, None }
	public enum FCItemType                 { ReadOnly, Hidden, Edit, Caption, CaptionColor, ValueColor, WorkFlowSetFieldValidated, WorkFlowResetFieldValidation }
	public enum WFFieldVisibility          { Visible, ReadOnly, Hidden }
	/// <summary>
	/// These are four of the six StageManipulationType names, but the two enums are separate types
	/// with their own numbering.
	/// </summary>
	public enum StageActionType            { FinishStage, ResetStage, Finish, Reset }
}
