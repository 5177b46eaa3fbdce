using System.Linq;
using AldeLin.Card;
using AldeLin.List;

namespace AldeLin.WinCE.Tests
{
    static partial class Program
    {
        // The workflow stages of the Customer visits card: it opens on the Contact stage without Next until the
        // stage's mandatory Contact is edited; Next shows the Visits stage's field, Back returns; Next past the last
        // stage restarts at Visits, where Finish ends the workflow and every field shows.
        static void CardWorkflowWalksTheStages(ErpStandIn erp)
        {
            TapRow(BackToTheOnlineHome(), "TitleColId", "Customer visits");
            var list = WaitFor(() => View<ListForm>());
            WaitFor(() => Rows(list, "FirstLineColId").Contains("C00040 Alpine Ski House") ? "listed" : null);
            TapRow(list, "FirstLineColId", "C00040 Alpine Ski House");
            var card = WaitFor(() => View<CardForm>());
            WaitFor(() => Rows(card, "FirstLineColId").Contains("Contact") ? "shown" : null);
            Check(!Rows(card, "FirstLineColId").Contains("Visits per Month"), "the Contact stage hides Visits per Month");
            Check(ToolbarButton(card, "Next") == null, "no Next before the stage's mandatory field is edited");

            EditText("Contact", "Mary Hall");
            CheckSaved(erp, "C00040", "Contact", "Mary Hall", "Contact | Mary Hall");
            WaitFor(() => ToolbarButton(card, "Next"));

            Click(ToolbarButton(card, "Next"));
            WaitFor(() => Rows(card, "FirstLineColId", "SecondLineColId").Contains("Visits per Month | 3") ? "the Visits stage" : null);
            Check(!Rows(card, "FirstLineColId").Contains("Contact"), "the Visits stage hides Contact");

            Click(ToolbarButton(card, "Back"));
            WaitFor(() => Rows(card, "FirstLineColId").Contains("Contact") ? "the Contact stage" : null);
            Check(ToolbarButton(card, "Back") == null, "no Back on the first stage");

            Click(ToolbarButton(card, "Next"));
            WaitFor(() => ToolbarButton(card, "Back"));
            Click(ToolbarButton(card, "Next"));
            Click(WaitFor(() => ToolbarButton(card, AldeLin.Resources.Strings.Strings.WORKFLOW_FINISH)));
            WaitFor(() => Rows(card, "FirstLineColId").Contains("Contact") && Rows(card, "FirstLineColId").Contains("Visits per Month") ? "every field" : null);
            Check(new[] { "Back", "Next", AldeLin.Resources.Strings.Strings.WORKFLOW_FINISH }.All(t => ToolbarButton(card, t) == null), "the workflow has ended");
        }
    }
}
