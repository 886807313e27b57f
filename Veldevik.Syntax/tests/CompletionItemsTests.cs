/*
 * Checks how completion list columns render a member's fields with and without HTML colouring, and
 * how a code action item takes its name, description, data and children from a fix or from a
 * refactoring. Two minimal implementations of ICodeFix and ICodeRefactor feed the second test, so
 * every value the item shows comes from properties the test sets.
 */
using System.Collections.Generic;
using System.Linq;
using Veldevik.Syntax.CodeCompletion;
using Xunit;

namespace Veldevik.Syntax.Tests
{
    public class CompletionItemsTests
    {
        /// <summary>
        /// Minimal ICodeFix whose only member is a settable description, so the test controls the
        /// text the action item shows.
        /// </summary>
        private class Fix : ICodeFix
        {
            public string Description { get; set; }
        }

        private class Refactor : ICodeRefactor
        {
            public string ActionName { get; set; }

            public string ActionDescription { get; set; }

            /// <summary>
            /// Defaults to an empty array, so refactorings built without children still give an
            /// empty sequence.
            /// </summary>
            public IEnumerable<ICodeRefactor> Children { get; set; } = new ICodeRefactor[0];
        }

        [Fact]
        public void NetColumnsWithAndWithoutHtml()
        {
            var members = new NetListMembers();
            var method = (ListMember)members.AddListMember();
            method.Qualifier = "public static";
            method.DataType = "String";
            method.Name = "Text.Format";
            method.MemberType = (int)MemberType.Method;
            method.Description = "Formats.";
            method.Parameters = new ParameterMembers();
            // One parameter, "int a", is added; column 4 later renders the whole parameter list as
            // "(int a)".
            method.Parameters.AddParameterMember().Text = "int a";

            // Without HTML, column 0 is the qualifier and column 2 the full name, both as plain
            // text.
            Assert.Equal("public static", members.GetColumnText(0, 0));
            Assert.Equal("Text.Format", members.GetColumnText(0, 2));
            members.UseHtmlFormatting = true;
            Assert.Equal("<font color=Blue>public static</font>", members.GetColumnText(0, 0));
            Assert.Equal("<font color=Teal>String</font>", members.GetColumnText(0, 1));
            // With HTML, only the part of the name after the dot is coloured: "Text.Format"
            // becomes "Text." followed by a coloured "Format".
            Assert.Equal("Text.<font color=SaddleBrown>Format</font>", members.GetColumnText(0, 2));
            Assert.Equal("(int a)", members.GetColumnText(0, 4));
            Assert.Equal("Formats.", members.GetColumnText(0, 5));

            var info = new NetParameterInfo { UseHtmlFormatting = true };
            var type = (ListMember)info.AddListMember();
            type.Qualifier = "new(int a) List";
            type.Name = "System.Collections.List";
            type.MemberType = (int)MemberType.Class2;
            // For an item typed Class2, the word after "new(int a)" is coloured, and the coloured
            // span includes its leading space.
            Assert.Equal("new(int a)<font color=Teal> List</font>", info.GetColumnText(0, 0));
            Assert.Equal("System.Collections.<font color=Teal>List</font>", info.GetColumnText(0, 2));
            // Switching the flag off returns plain text for the same item, so formatting is
            // applied each time a column is read.
            info.UseHtmlFormatting = false;
            Assert.Equal("System.Collections.List", info.GetColumnText(0, 2));
        }

        [Fact]
        public void CodeActionItemsFromFixAndRefactoring()
        {
            var fix = new Fix { Description = "Add using System" };
            // An item built from a fix takes its Name from Description, keeps the fix itself as
            // CustomData and has no child items.
            var fixItem = new CodeActionItem { CodeFix = fix };
            Assert.Equal("Add using System", fixItem.Name);
            Assert.Same(fix, fixItem.CustomData);
            Assert.Null(fixItem.ChildItems);

            var refactor = new Refactor
            {
                ActionName = "Extract",
                ActionDescription = "Extract code",
                Children = new[] { new Refactor { ActionName = "Extract method" }, new Refactor { ActionName = "Extract local" } },
            };
            // An item built from a refactoring takes Name and Description from ActionName and
            // ActionDescription, and turns each child refactoring into a child item, in order.
            var item = new CodeActionItem { CodeRefactor = refactor };
            Assert.Equal("Extract", item.Name);
            Assert.Equal("Extract code", item.Description);
            Assert.Equal(new[] { "Extract method", "Extract local" }, item.ChildItems.Select(x => x.Name));
        }
    }
}
