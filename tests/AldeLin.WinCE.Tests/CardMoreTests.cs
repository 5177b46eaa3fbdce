using System.Linq;
using System.Windows.Forms;
using Resco.UIElements;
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

        // The server's field-control answer: on the Customer visits card a visits count over the page's rule is kept
        // by the stand-in, whose answer shows the rule's message box; a count the rule allows is saved.
        static void AValueTheServerRefusesShowsItsMessage(ErpStandIn erp)
        {
            EditText("Visits per Month", "25");
            var box = WaitFor(() => OnUi(() => Application.OpenForms.OfType<Utils.CustomMessageBox.MessageBoxForm>().FirstOrDefault()));
            string message = BoxText(box);
            Click(OnUi(() => Find<Resco.UIElements.Controls.UIElementPanelControl>(box).Children.OfType<UIButton>().First()));
            WaitFor(() => OnUi(() => Application.OpenForms.OfType<Utils.CustomMessageBox.MessageBoxForm>().Any()) ? null : "answered");
            Check(message == "A customer can be visited at most 20 times a month.", "the box shows the rule's message: " + message);
            WaitFor(() => Rows(View<CardForm>(), "FirstLineColId", "SecondLineColId").Contains("Visits per Month | 3") ? "kept" : null);
            Check(ServerValue(erp, "C00040", "Visits_per_Month") == "3", "the refused value is not saved");

            EditText("Visits per Month", "12");
            CheckSaved(erp, "C00040", "Visits_per_Month", "12", "Visits per Month | 12");
        }
    }
}
