// ItemPriceList JavaScript Schema Version: 1
// Stand-in for the ERP server's script of the offline page Item prices (table 27 Item): a unit price must be
// above zero; Raise price by 10% puts 10% on the unit price.
function ItemPriceList()
{
	this.No = "";
	this.Description = "";
	this.Unit_Price = 0;
}
DefineRecord(ItemPriceList, "ItemPriceList", { No: "Code", Description: "Text", Unit_Price: "Decimal" });

ItemPriceList.prototype.OnValidateUnit_Price = function ()
{
	if (this.Unit_Price <= 0)
		throw new Error("The unit price of item " + this.No + " must be greater than 0.");
};

ItemPriceList.prototype.OnPressedRaise_Price = function ()
{
	this.SetUnit_Price(Math.round(this.Unit_Price * 110) / 100, true);
};
