/*
 * Exercises the client profile against a server run by ServerTestBase. The tests cover rejected
 * logins, signing in and out, signing in again from a saved password after a restart, cancelling a
 * login, resetting a password with a mailed code, signing in again after the connection drops, and
 * summary report settings at global and team coverage. The inherited Settle returns a promise's
 * error, which is null on success; its overload with an out parameter returns the value and hands
 * back the error. Reach tells whether the connector gets to the given state.
 */
using System;
using System.Linq;
using IxvoNo.DTS;
using IxvoNo.DTS.Enums;
using IxvoNo.DTS.Exceptions;
using IxvoNo.Server;
using UnityEngine;
using Xunit;

namespace IxvoNo.Tests
{
    public class ProfileTests : ServerTestBase
    {
        /// <summary>
        /// Signs in as the administrator once a database is selected, and fails on any login error.
        /// </summary>
        private void SignIn(string password = AdminPassword, bool savePassword = false)
        {
            Assert.True(Reach(ConnectionState.DatabaseSelected));
            Assert.Null(Settle(profile.Authentication.Login(AdminEMail, password, savePassword)));
        }

        [Fact]
        public void SignsInOutAndAgainByItselfOnTheNextStart()
        {
            Start();
            Assert.True(Reach(ConnectionState.DatabaseSelected));
            // Each bad login is rejected with its own exception type, and none of them leaves a
            // user signed in.
            Assert.IsType<NotFoundException>(Settle(profile.Authentication.Login(AdminEMail, "wrong", true)));
            Assert.IsType<ErrorEmptyEmailException>(Settle(profile.Authentication.Login("", AdminPassword, true)));
            Assert.IsType<ErrorEmptyUserPasswordException>(Settle(profile.Authentication.Login(AdminEMail, "", true)));
            Assert.False(profile.UserExists.Value);

            SignIn(savePassword: true);
            Assert.True(profile.UserExists.Value);
            Assert.Equal(AdminEMail, profile.CurrentUserInfo.Value.eMail);
            Assert.Equal("IxvoNo Demo Team", profile.CurrentTeamInfo.Value.name);
            // Signing in with savePassword true keeps the password, and GetSavedPassword returns
            // it.
            Assert.Equal(AdminPassword, profile.Authentication.GetSavedPassword());

            Quit();
            // After a restart without starting a server, the user still counts as signed in from
            // the saved login, and the last logged user's info can be read back.
            Start(startServer: false);
            Assert.True(profile.UserExists.Value);
            Assert.True(Reach(ConnectionState.New));
            Assert.Equal(AdminEMail, Settle(profile.Authentication.GetLastLoggedUserInfo(), out _).eMail);

            // Logout(false) clears the user and the saved password, and the connector goes back to
            // DatabaseSelected.
            Assert.Null(Settle(profile.Authentication.Logout(false)));
            Assert.False(profile.UserExists.Value);
            Assert.Equal(default(Guid), (Guid)profile.CurrentUserInfo.Value.id);
            Assert.Null(profile.Authentication.GetSavedPassword());
            Assert.Equal(ConnectionState.DatabaseSelected, connector.State.Value);

            // CancelLogin cancels the login already under way, which settles with
            // OperationCanceledException. The login started after it still runs and fails on the
            // wrong password, so no user ends up signed in.
            var cancelled = profile.Authentication.Login(AdminEMail, AdminPassword, false);
            profile.Authentication.CancelLogin();
            var latest = profile.Authentication.Login(AdminEMail, "wrong", false);
            Assert.IsType<OperationCanceledException>(Settle(cancelled));
            Assert.NotNull(Settle(latest));
            Assert.False(profile.UserExists.Value);
        }

        [Fact]
        public void ResetsAPasswordWithTheMailedCode()
        {
            Start();
            Assert.True(Reach(ConnectionState.DatabaseSelected));
            var mail = new ResetPasswordMail { userEMail = AdminEMail, sender = "IxvoNo", subject = "reset", bodyTextBefore = "code: ", bodyTextAfter = "." };
            Assert.Null(Settle(data.Users.ResetPassword(mail)));
            // The body is bodyTextBefore, then the code, then bodyTextAfter. Since "code: " is six
            // characters, Substring(6, 6) takes the code, so a body "code: 482913." gives
            // "482913".
            var code = server.State.mails.Last().bodyText.Substring(6, 6);

            // The wrong code is chosen so it always differs from the real one: "000000", or
            // "111111" when the real code is "000000".
            Settle(data.Users.ConfirmResetPassword(AdminEMail, "000000" == code ? "111111" : "000000", "new-secret"), out var error);
            Assert.IsType<NotFoundException>(error);
            var result = Settle(data.Users.ConfirmResetPassword(AdminEMail, code, "new-secret"), out error);
            Assert.Null(error);
            // The confirmation's result goes to CompleteResetPasswordLogin, which signs in with
            // the new password.
            Assert.Null(Settle(profile.Authentication.CompleteResetPasswordLogin(AdminEMail, "new-secret", result)));
            Assert.Equal(AdminEMail, profile.CurrentUserInfo.Value.eMail);

            // Logout(true) is followed by a sign-in with the new password, showing the reset took
            // effect.
            Assert.Null(Settle(profile.Authentication.Logout(true)));
            SignIn("new-secret");
            Assert.True(profile.UserExists.Value);
        }

        [Fact]
        public void SignsInAgainWithTheTokenWhenTheConnectionComesBack()
        {
            // The 0.2 second ping interval lets the connector notice the lost and the restored
            // server within the waits.
            Start(secondsBetweenPings: 0.2f);
            SignIn();
            server.Dispose();
            Assert.True(Reach(ConnectionState.None));
            // Losing the connection leaves the user signed in on the client.
            Assert.True(profile.UserExists.Value);

            // The new server takes over the old one's state, so it still knows the user; reaching
            // New with the same user shows the client signed in again by itself.
            server = new StandInServer(server.State);
            server.Start(port);
            Assert.True(Reach(ConnectionState.New));
            Assert.Equal(AdminEMail, profile.CurrentUserInfo.Value.eMail);
        }

        [Fact]
        public void SummaryReportSettingsFallBackAndAreSaved()
        {
            Start();
            SignIn();
            var active = Settle(profile.SummaryReport.GetActiveSettings(), out _);
            // With nothing saved yet, the active settings carry the default prices format.
            Assert.Equal(SummaryReportSettings.Default.PricesFormat, active.PricesFormat);

            var global = SummaryReportSettings.Default;
            global.PricesFormat = "{0} EUR";
            Assert.Null(Settle(profile.SummaryReport.Save(SummaryReportSettings.Coverage.Global, global)));
            Assert.Equal("{0} EUR", Settle(profile.SummaryReport.GetActiveSettings(), out _).PricesFormat);

            var team = SummaryReportSettings.Default;
            team.PricesFormat = "{0} CHF";
            // Saved team settings take precedence in the active settings, while the saved global
            // settings stay as they were.
            Assert.Null(Settle(profile.SummaryReport.Save(SummaryReportSettings.Coverage.Team, team)));
            Assert.Equal("{0} CHF", Settle(profile.SummaryReport.GetActiveSettings(), out _).PricesFormat);
            Assert.Equal("{0} EUR", Settle(profile.SummaryReport.GetSettings(SummaryReportSettings.Coverage.Global), out _).PricesFormat);
        }
    }
}
