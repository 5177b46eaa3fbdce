/*
 * Builds fields and pages directly and checks the workflow helper's parsing and validation, then
 * the field-control parser. The constructor creates the test platform before each test.
 */
using System;
using System.Collections.Generic;
using AldeLin.Card;
using AldeLin.Model.Configuration;
using AldeLin.WebService.Parser;
using Xunit;
namespace AldeLin.Tests.Core
{
    /// <summary>
    /// The rules the card's workflow and the server's field-control answer rest on: a field's stages as the server
    /// names them, a page's stages checked as a whole, and the field-control commands of an answer.
    /// </summary>
    public class CardWorkflowRuleTests
    {
        public CardWorkflowRuleTests() { TestPlatform.Create(); }

        /// <summary>
        /// F builds field F on page P with the stage string under test. inMenu sets
        /// IsDisplayInMenu.
        /// </summary>
        static AldeLin.Model.AldeLinConfiguration.AldeLinField F(string stages, bool inMenu = false)
        {
            return new AldeLin.Model.AldeLinConfiguration.AldeLinField { PageName = "P", Name = "F", WorkflowVisibleInStages = stages, IsDisplayInMenu = inMenu };
        }

        [Fact]
        public void AFieldsStagesAreVisibleHiddenOrReadOnlyByPosition()
        {
            var titles = new[] { "Contact", "Visits", "Close" };
            // The string has one comma-separated entry per stage, by position: empty is Visible, h
            // is Hidden and r is ReadOnly, mapped onto the three titles. The result is indexed by
            // stage number.
            var stages = WorkflowWizardHelper.ParseWorkflowVisibleInStages(F(",h,r"), titles);
            Assert.Equal(new[] { WFFieldVisibility.Visible, WFFieldVisibility.Hidden, WFFieldVisibility.ReadOnly }, new[] { stages[0], stages[1], stages[2] });
            // a field of the page's menu is hidden where it would be read-only; a field with no stages shows in each
            Assert.Equal(WFFieldVisibility.Hidden, WorkflowWizardHelper.ParseWorkflowVisibleInStages(F("r", true), titles)[0]);
            // A null string yields one entry per title, three here.
            Assert.Equal(3, WorkflowWizardHelper.ParseWorkflowVisibleInStages(F(null), titles).Count);
            // With no titles the result is null.
            Assert.Null(WorkflowWizardHelper.ParseWorkflowVisibleInStages(F(null), null));
            // An unknown letter such as x throws a plain Exception carrying this message.
            Assert.Contains("WorkflowVisibleInStages contains invalid value", Assert.Throws<Exception>(() => WorkflowWizardHelper.ParseWorkflowVisibleInStages(F(",x"), titles)).Message);
        }

        /// <summary>
        /// Field i gets the name Fi, index i, an empty relation map and the i-th stage map.
        /// </summary>
        static Page PageWith(string[] titles, params IDictionary<uint, WFFieldVisibility>[] fieldStages)
        {
            var page = new Page("P") { WorkflowStageTitles = titles };
            for (int i = 0; i < fieldStages.Length; i++)
                page.AddField(new Field { Name = "F" + i, Index = i, AllRelations = new Dictionary<int, Relation>(), WorkflowVisibilityOFStages = fieldStages[i] });
            return page;
        }

        [Fact]
        public void APagesStagesEachNeedAVisibleFieldAndATitle()
        {
            var contact = new Dictionary<uint, WFFieldVisibility> { { 0, WFFieldVisibility.Visible }, { 1, WFFieldVisibility.Hidden } };
            var visits = new Dictionary<uint, WFFieldVisibility> { { 0, WFFieldVisibility.Hidden }, { 1, WFFieldVisibility.Visible } };
            var page = PageWith(new[] { "Contact", "Visits" }, contact, visits);
            // Each of the two stages has one visible field and there are two titles for two
            // stages, so two stage entries are filled in.
            WorkflowWizardHelper.SetWorkflowInfoToPage(page);
            Assert.Equal(2, page.WorkflowFieldsOfStages.Count);

            var readOnly = new Dictionary<uint, WFFieldVisibility> { { 0, WFFieldVisibility.Hidden }, { 1, WFFieldVisibility.ReadOnly } };
            // Stage 1 has a Hidden field and a ReadOnly one but no Visible field, so a read-only
            // field does not count as editable and the page is refused.
            Assert.Contains("stages without editable field", Assert.Throws<Exception>(() => WorkflowWizardHelper.SetWorkflowInfoToPage(PageWith(new[] { "Contact", "Visits" }, contact, readOnly))).Message);
            // One title for two stages is refused.
            Assert.Contains("titles don't match", Assert.Throws<Exception>(() => WorkflowWizardHelper.SetWorkflowInfoToPage(PageWith(new[] { "Contact" }, contact, visits))).Message);
        }

        [Fact]
        public void AFieldControlAnswerHoldsItsMessageBoxAndFieldRules()
        {
            // The answer is comma-separated key:value pairs. mc is the caption, mt the text, mb
            // the box type, r a read-only field and h a hidden field. A literal comma would end
            // the pair, so the text's comma is written as ### and comes back as a comma.
            var fc = new FieldsControlParser().Parse("mi:1,mc:Visit plan,mt:At most 20###not 25,mb:Ok,r:Name,h:City");
            Assert.Equal("At most 20,not 25", fc.MessageBox.Text);
            Assert.Equal("Visit plan", fc.MessageBox.Caption);
            Assert.Equal(FCMessageBoxType.Ok, fc.MessageBox.Type);
            Assert.True(fc.Is("Name", FCItemType.ReadOnly));
            Assert.True(fc.Is("City", FCItemType.Hidden));
            // a box without its text, and the client's answer to a box, show nothing
            Assert.Null(new FieldsControlParser().Parse("mi:1,mc:Visit plan,mb:Ok").MessageBox);
            Assert.Null(new FieldsControlParser().Parse(FieldsControlParser.GetMessageBoxResponse("1", "Ok")).MessageBox);
        }
    }
}
