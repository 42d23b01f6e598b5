/*
 * Drives push, token, link and video flows through screen commands that deliver a notification, a
 * new push token or an opened link to the app. Each test then checks the page shown and the care
 * service's log. A video call's stored session and its end are tied together through the session
 * id read off the screen.
 */
using System;
using System.Text.RegularExpressions;
using Xunit;

namespace TouchPoint.Tests
{
    public class PushAndVideoTests : AppTest
    {
        /// <summary>
        /// Semicolon-separated key=value pairs; the later survey push shows the keys may come in
        /// any order.
        /// </summary>
        const string VideoPush = "push type=video;id=https://video.example/visit/4521;message=Your nurse is ready;title=Nurse visit";

        /// <summary>
        /// Gives the first "session-" word on the screen, or an empty string when none is shown.
        /// </summary>
        static string Session(string shown) => Regex.Match(shown, @"session-\w+").Value;

        [Fact]
        public void AVideoTouchPointAndAnAcceptedVideoRequestOpenTheVideoChat()
        {
            SignIn("renritor", "maria", "care1234");
            var shown = Do("select Video Chat");
            Assert.Contains("(VideoChatPage)", shown);
            var session = Session(shown);
            // Selecting the Video Chat touch point stores a session with that touch point's
            // schedule and the patient's id.
            Assert.True(Logged("STORED video-session session=" + session + " schedule=102 patient=3101"));

            shown = Do("tap End Call");
            Assert.Contains("(TouchPointsPage)", shown);
            Assert.True(Logged("STORED video-end session=" + session));

            // The push's id ends in 4521, and the session stored after Launch has schedule 4521.
            Do(VideoPush);
            shown = Do("tap Launch");
            Assert.Contains("(VideoChatPage)", shown);
            Assert.True(Logged("STORED video-session session=" + Session(shown) + " schedule=4521"));
        }

        [Fact]
        public void PushMessagesShowTheirBannerOnTheTouchPointsAndVitalsPages()
        {
            SignIn("renritor", "maria", "care1234");
            var shown = Do("push type=survey;id=101;message=Your check-in is ready;title=Heart Health");
            Assert.Contains("Heart Health\nYour check-in is ready\n[Button] Launch\n[Button] Ignore", shown);
            Assert.Contains(">> Notification: Heart Health: Your check-in is ready", shown);
            // Exactly one alert sound per push; a second match would mean the sound played twice.
            Assert.Single(Regex.Matches(shown, ">> Plays sound alert"));
            // Speech joins the page's own prompt and the push message with a comma.
            Assert.Contains(">> Speaks: TouchPoints are available for this visit., Your check-in is ready", shown);
            shown = Do("tap Ignore");
            Assert.DoesNotContain("Heart Health", shown);
            // The values are read by their keys, whatever their order.
            shown = Do("push title=Heart Health;id=101;message=Your check-in is ready;type=survey");
            Assert.Contains("Heart Health\nYour check-in is ready\n[Button] Launch", shown);
            shown = Do("tap Launch");
            Assert.Contains("(SurveyPage)", shown);
            Assert.Contains("What is your weight today?", shown);
            Do("back");

            Do("menu");
            Do("tap Vital Signs");
            // On the Vitals page the same video push plays the appointment sound, and Launch opens
            // the browser at the push's id instead of the video chat page opened from the
            // TouchPoints page.
            shown = Do(VideoPush);
            Assert.Contains("(VitalsPage)", shown);
            Assert.Contains("Nurse visit\nYour nurse is ready", shown);
            Assert.Single(Regex.Matches(shown, ">> Plays sound appointment"));
            shown = Do("tap Launch");
            Assert.Contains(">> Browser opens https://video.example/visit/4521", shown);
        }

        [Fact]
        public void ANewTokenOfASignedInPatientReachesTheCareService()
        {
            SignIn("renritor", "maria", "care1234");
            var token = "fcm-" + Guid.NewGuid().ToString("N");
            Do("token " + token);
            // The new token is stored against both the signed-in patient's id and user id.
            Assert.True(Logged("STORED push patient=3101 user=5101 type=fcm token=" + token));
        }

        [Fact]
        public void ASurveyLinkOpensTheTouchPoints()
        {
            SignIn("renritor", "maria", "care1234");
            Do("menu");
            Assert.Contains("(SettingsPage)", Do("tap Settings"));
            // The link is opened while Settings is showing, so reaching TouchPoints proves that
            // the link itself navigates.
            var shown = Do("link https://touchpoint.example/survey/101");
            Assert.Contains("(TouchPointsPage)", shown);
            Assert.Contains("Daily check-in", shown);
        }
    }
}
