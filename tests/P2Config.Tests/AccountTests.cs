/*
 * Tests of the window's accounts part, driven through Harness. Each test starts from a fresh
 * P2_Service key, optionally seeded with accounts stored flat as name, password, name, password.
 * It opens the window, types and clicks, then checks the list view, the text boxes' colour and
 * tooltip, and the "accounts" value read back from the registry. Modal boxes are answered by
 * Harness.Answer, which must be armed before the click that opens them.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

using PortablePersonality.Protocol;
using Xunit;

namespace PortablePersonality.Tests
{
    /// <summary>
    /// The accounts: shown, added, removed, written by Apply / OK, or left by Cancel.
    /// </summary>
    public class AccountTests
    {
        [Fact]
        public void Add_ValidAccounts_ByEnterAndPlus()
        {
            using (Harness window = new Harness(true))
            {
                window.Open();
                window.Type("m_textBoxAccountName", "alice1234");
                window.Type("m_textBoxPassword", "secret123");
                // Enter in the password box adds the typed account, just as the plus button does
                // below.
                window.Raise("m_textBoxPassword", "OnKeyPress", new KeyPressEventArgs('\r'));
                window.Type("m_textBoxAccountName", "bobby5678");
                window.Type("m_textBoxPassword", "secret456");
                window.Get<Button>("m_btnAddAccount").PerformClick();

                ListView list = window.Get<ListView>("m_listViewAccountNames");
                Assert.Equal(new[] { "alice1234", "bobby5678" }, StartTests.Texts(list));
                Assert.Equal(0, list.Items[1].ImageIndex);
                Assert.True(window.Get<Button>("btnApply").Enabled);
                // After an add, the name box shows its prompt text again and the password box
                // turns gray.
                Assert.Equal("Enter Account Name..", window.Get<TextBox>("m_textBoxAccountName").Text);
                Assert.Equal(Color.Gray, window.Get<TextBox>("m_textBoxPassword").ForeColor);
            }
        }

        [Theory]
        [InlineData("alice", "User name must consist of 8-16 alphanumeric characters")]
        [InlineData("alice1234", "Account name already exists")]
        public void Add_RefusedName_TurnsRedAndAddsNothing(string name, string toolTip)
        {
            // The key already holds "alice1234", so the second case is refused as a duplicate. The
            // first is refused because "alice" has 5 characters, under the 8 required.
            using (Harness window = new Harness(true, "alice1234", "secret123"))
            {
                window.Open();
                window.Type("m_textBoxAccountName", name);
                window.Type("m_textBoxPassword", "other1234");
                TextBox nameBox = window.Get<TextBox>("m_textBoxAccountName");
                Assert.Equal(Color.Red, nameBox.ForeColor);
                Assert.Equal(toolTip, window.Get<ToolTip>("m_toolTipAccountName").GetToolTip(nameBox));

                // The refusal box is modal, so PerformClick returns only after the timer set here
                // has answered it; arming it after the click would hang the test.
                var refusal = Harness.Answer("Invalid Credentials", DialogResult.OK);
                window.Get<Button>("m_btnAddAccount").PerformClick();

                // A non-empty list proves the box was opened and answered.
                Assert.NotEmpty(refusal);
                Assert.Equal(new[] { "alice1234" }, StartTests.Texts(window.Get<ListView>("m_listViewAccountNames")));
            }
        }

        [Fact]
        public void Password_TypedAgainAfterLeavingAnInvalidOne_IsKept()
        {
            using (Harness window = new Harness(true))
            {
                window.Open();
                // "abc" has 3 characters, so it is invalid when the box is left. The valid
                // password typed next must then be kept, in black.
                window.Type("m_textBoxPassword", "abc");
                window.Raise("m_textBoxPassword", "OnLeave", EventArgs.Empty);
                window.Type("m_textBoxPassword", "secret123");

                TextBox passwordBox = window.Get<TextBox>("m_textBoxPassword");
                Assert.Equal("secret123", passwordBox.Text);
                Assert.Equal(Color.Black, passwordBox.ForeColor);
            }
        }

        /// <summary>
        /// 7 characters fail, 8 and 16 pass, and 17 fail. "!" is not alphanumeric. A trailing line
        /// break fails because the pattern ends in \z rather than $.
        /// </summary>
        [Theory]
        [InlineData("abcdefg", false)]
        [InlineData("abcdefgh", true)]
        [InlineData("abcdefgh12345678", true)]
        [InlineData("abcdefgh123456789", false)]
        [InlineData("abcdefg!", false)]
        [InlineData("abcdefgh\n", false)]
        public void AccountFormat_Is8To16Alphanumerics(string text, bool valid)
        {
            Assert.Equal(valid, PpConverter.IsValidUsernameFormat(text));
        }

        [Fact]
        public void Remove_SelectedAccounts_UntilNoneIsLeft()
        {
            using (Harness window = new Harness(true, "alice1234", "pass1111", "bobby5678", "pass2222", "carol9012", "pass3333"))
            {
                window.Open();
                ListView list = window.Get<ListView>("m_listViewAccountNames");
                Button remove = window.Get<Button>("m_btnRemoveAccount");
                // Selecting items 0 and 2 removes the first and third accounts in one click,
                // leaving only the middle one.
                list.SelectedIndices.Add(0);
                list.SelectedIndices.Add(2);
                remove.PerformClick();
                Assert.Equal(new[] { "bobby5678" }, StartTests.Texts(list));

                list.SelectedIndices.Add(0);
                remove.PerformClick();
                // Once the last account is gone, the list holds a single prompt item instead of
                // being empty.
                Assert.Equal(new[] { "Add Account Names.." }, StartTests.Texts(list));

                // Apply asks "Start service?"; answering No lets the click return.
                Harness.Answer("Start service?", DialogResult.No);
                window.Get<Button>("btnApply").PerformClick();
                // Removing every account writes an empty array, not a missing value.
                Assert.Empty((string[])Harness.ReadServiceValue("accounts"));
            }
        }

        [Theory]
        [InlineData("btnApply")]
        [InlineData("btnOkay")]
        public void ApplyAndOk_WriteAccountsToRegistry(string button)
        {
            using (Harness window = new Harness(true, "alice1234", "secret123"))
            {
                ConfigGUI gui = window.Open();
                window.Type("m_textBoxAccountName", "bobby5678");
                window.Type("m_textBoxPassword", "secret456");
                // Enter in the name box adds the account too.
                window.Raise("m_textBoxAccountName", "OnKeyPress", new KeyPressEventArgs('\r'));
                var question = Harness.Answer("Start service?", DialogResult.No);
                window.Get<Button>(button).PerformClick();

                Assert.NotEmpty(question);
                // Both the seeded pair and the added pair are written, in list order.
                Assert.Equal(new[] { "alice1234", "secret123", "bobby5678", "secret456" },
                             (string[])Harness.ReadServiceValue("accounts"));
                Assert.False(window.Get<Button>("btnApply").Enabled);
                // Apply leaves the window shown; OK hides it. In both cases Apply turns off once
                // the list is written.
                Assert.Equal(button == "btnApply", gui.Visible);
            }
        }

        [Fact]
        public void Apply_NoServiceKey_ShowsErrorAndStaysEnabled()
        {
            using (Harness window = new Harness(false))
            {
                // With no service key, the window reports it at open, so the answer is armed
                // before Open.
                Harness.Answer("Portable Personality not installed", DialogResult.OK);
                window.Open();
                window.Type("m_textBoxAccountName", "alice1234");
                window.Type("m_textBoxPassword", "secret123");
                window.Get<Button>("m_btnAddAccount").PerformClick();
                // Apply then fails with an Error box and stays enabled, since nothing was written.
                var error = Harness.Answer("Error", DialogResult.OK);
                window.Get<Button>("btnApply").PerformClick();

                Assert.NotEmpty(error);
                Assert.True(window.Get<Button>("btnApply").Enabled);
            }
        }

        [Fact]
        public void Ok_UnfinishedAccount_IsAddedFirst()
        {
            using (Harness window = new Harness(true))
            {
                window.Open();
                window.Type("m_textBoxAccountName", "alice1234");
                window.Type("m_textBoxPassword", "secret123");
                // OK with an account typed but not added asks first; Yes adds it before writing.
                var unfinished = Harness.Answer("Unfinished Account", DialogResult.Yes);
                Harness.Answer("Start service?", DialogResult.No);
                window.Get<Button>("btnOkay").PerformClick();     // Apply is off: the list is unchanged

                Assert.NotEmpty(unfinished);
                Assert.Equal(new[] { "alice1234" }, StartTests.Texts(window.Get<ListView>("m_listViewAccountNames")));
                Assert.Equal(new[] { "alice1234", "secret123" }, (string[])Harness.ReadServiceValue("accounts"));
            }
        }

        [Fact]
        public void Cancel_ClosesWithoutWriting()
        {
            using (Harness window = new Harness(true, "alice1234", "secret123"))
            {
                ConfigGUI gui = window.Open();
                window.Type("m_textBoxAccountName", "bobby5678");
                window.Type("m_textBoxPassword", "secret456");
                window.Get<Button>("m_btnAddAccount").PerformClick();
                // Cancel hides the window and leaves the registry at the seeded pair, though an
                // account was added to the list.
                window.Get<Button>("btnCancel").PerformClick();

                Assert.False(gui.Visible);
                Assert.Equal(new[] { "alice1234", "secret123" }, (string[])Harness.ReadServiceValue("accounts"));
            }
        }
    }
}
