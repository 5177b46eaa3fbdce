// Global JavaScript Schema Version: 1
// Stand-in for the ERP server's JavaScript template framework (GetJSTemplates): the record that the page
// classes (ScriptTemplate_<page>_<version>.js) build on, the change log it keeps while the client's DoWork
// replays the user's changes, and the result XML the client reads back (JavaScriptExecutionResultXml).
// The client runs this part once, then DoWork (from its line to the end, with the client's instances and
// changes in place of the marker) for each change.

var minDate = new Date(0, 0, 1);
var changeLogs = [];
var nextCardId = -1;
var recordChangeLog = false;
var processedIndex = -1;

// Gives a page class the members the client calls: InitIdentifiers, InitParent, Init<field>, Set<field>,
// Get<field>, Insert, Delete and the events (a page class defines OnValidate<field>, OnPressed<field>,
// OnInsert, OnDelete, OnOpen, OnClose where it has logic). fields: field name -> field type.
function DefineRecord(recordClass, pageName, fields)
{
	var proto = recordClass.prototype;
	proto.PageName = pageName;
	proto.Fields = fields;
	proto.InitIdentifiers = function (cardId, parentPageName, parentFieldName, parentCardId, exists, isRoot)
	{
		this.CardId = cardId;
		this.ParentPageName = parentPageName;
		this.ParentFieldName = parentFieldName;
		this.ParentCardId = parentCardId;
		this.Exists = exists;
		this.IsRoot = isRoot;
	};
	proto.InitParent = function (parent)
	{
		this.Parent = parent;
	};
	proto.Insert = function (runTrigger)
	{
		if (!this.CardId)
			this.CardId = nextCardId--;
		this.Exists = true;
		LogChange(this, "Insert", null, null, null, runTrigger);
	};
	proto.Delete = function (runTrigger)
	{
		this.Exists = false;
		LogChange(this, "Delete", null, null, null, runTrigger);
	};
	var events = ["OnInsert", "OnDelete", "OnOpen", "OnClose"];
	for (var i = 0; i < events.length; i++)
	{
		if (!proto[events[i]])
			proto[events[i]] = function () { };
	}
	for (var name in fields)
		DefineField(proto, name);
}

function DefineField(proto, name)
{
	proto["Init" + name] = function (value)
	{
		this[name] = value;
	};
	proto["Get" + name] = function ()
	{
		return this[name];
	};
	// Sets the value (logged as a change of the record) and runs the field's OnValidate when asked; a refused
	// value throws, which ends DoWork with the error.
	proto["Set" + name] = function (value, validate)
	{
		var originalValue = this[name];
		this[name] = value;
		LogChange(this, "Update", name, originalValue, value, validate);
		if (validate && this["OnValidate" + name])
			this["OnValidate" + name]();
	};
}

function LogChange(record, type, fieldName, originalValue, newValue, validate)
{
	if (!recordChangeLog)
		return;
	var fieldType = fieldName == null ? null : record.Fields[fieldName];
	changeLogs.push({
		type: type,
		cardId: record.CardId,
		pageName: record.PageName,
		fieldName: fieldName,
		originalValue: type == "Update" ? ToReal(originalValue, fieldType) : null,
		newValue: type == "Update" ? ToReal(newValue, fieldType) : null,
		validate: validate ? true : false,
		processedIndex: processedIndex
	});
}

// A value in the client's real format ("" for an empty date or time).
function ToReal(value, fieldType)
{
	if (value === null || value === undefined)
		return null;
	if (value === minDate)
		return "";
	if (fieldType == "Boolean")
		return value ? "true" : "false";
	if (fieldType == "Date")
		return value.getFullYear() + "-" + Pad(value.getMonth() + 1, 2) + "-" + Pad(value.getDate(), 2);
	if (fieldType == "Time")
		return Pad(value.getHours(), 2) + ":" + Pad(value.getMinutes(), 2) + ":" + Pad(value.getSeconds(), 2) + ".0000000";
	if (fieldType == "DateTime")
		return value.toISOString();
	return String(value);
}

function Pad(number, length)
{
	var text = String(number);
	while (text.length < length)
		text = "0" + text;
	return text;
}

function XmlEscape(text)
{
	return String(text).replace(/&/g, "&amp;").replace(/</g, "&lt;").replace(/>/g, "&gt;").replace(/"/g, "&quot;");
}

function ValueXml(elementName, value)
{
	if (value === null)
		return "<" + elementName + " xsi:nil=\"true\" />";
	return "<" + elementName + ">" + XmlEscape(value) + "</" + elementName + ">";
}

// The result: the changes logged with the index reached, or the error that stopped the run.
function ResultXml(error)
{
	var xml = "<Result xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\">";
	if (error != null)
		return xml + "<Error>" + XmlEscape(error.message || error) + "</Error></Result>";
	xml += "<ChangeLogs processedIndex=\"" + processedIndex + "\">";
	for (var i = 0; i < changeLogs.length; i++)
	{
		var change = changeLogs[i];
		xml += "<ChangeLog type=\"" + change.type + "\" cardId=\"" + change.cardId + "\" pageName=\"" + XmlEscape(change.pageName) + "\"";
		if (change.fieldName != null)
			xml += " fieldName=\"" + XmlEscape(change.fieldName) + "\"";
		xml += " validate=\"" + change.validate + "\" processedIndex=\"" + change.processedIndex + "\">";
		xml += ValueXml("OriginalValue", change.originalValue) + ValueXml("NewValue", change.newValue) + "</ChangeLog>";
	}
	return xml + "</ChangeLogs></Result>";
}

function DoWork()
{
	processedIndex = -1;
	try
	{
		// DO NOT REMOVE: here comes the method to execute
	}
	catch (e)
	{
		return ResultXml(e);
	}
	return ResultXml(null);
}
