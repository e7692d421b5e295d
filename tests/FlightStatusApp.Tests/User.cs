using System;
using System.Linq;
using System.Threading;
using LinearLayout = Android.Widget.LinearLayout;
using StandIn;
using Xamarin.Forms;
using Xunit;

namespace FlightStatusApp.Tests
{
    /// <summary>
    /// What a user does with the app on the Android stand-in: looks, taps, types, answers
    /// dialogs. Each runs on the main loop.
    /// </summary>
    public static class User
    {
        public static bool Sees(string text)
        {
            return Phone.VisibleText().Split('\n').Any(line => line.Trim() == text);
        }

        public static void WaitToSee(string text, int seconds = 30)
        {
            TheApp.WaitUntil(() => Sees(text), seconds, text);
        }

        static Element ShowingText(string text)
        {
            return Shown<Element>(e => Phone.TextOf(e)?.Trim() == text);
        }

        static T Shown<T>(Func<T, bool> match) where T : Element
        {
            return Phone.ShownElements().OfType<T>().LastOrDefault(match);
        }

        /// <summary>
        /// Taps the text on screen: the view around it that takes taps gets the tap.
        /// </summary>
        public static void Tap(string text)
        {
            WaitForSlides();
            TheApp.WaitUntil(() =>
            {
                Element element = ShowingText(text);
                if (element != null)
                {
                    Tap(element);
                }
                return element != null;
            }, 30, text);
        }

        /// <summary>
        /// Taps element: the view in it, or around it, that takes taps gets the tap.
        /// </summary>
        public static void Tap(Element element)
        {
            if (!Phone.Loop.IsMainThread)
            {
                WaitForSlides();
            }
            TheApp.WaitUntil(() => Phone.ShownElements().Contains(element), 30, "the view to tap");
            Phone.Loop.Invoke(() =>
            {
                var inside = Phone.ShownElements().OfType<View>().FirstOrDefault(v => v.GestureRecognizers.OfType<TapGestureRecognizer>().Any() && IsWithin(v, element));
                for (var e = inside ?? element; e != null; e = e.Parent)
                {
                    if (e is Cell cell && cell.Parent is ListView list)
                    {
                        list.NotifyRowTapped(list.TemplatedItems.GetGlobalIndexOfItem(cell.BindingContext), cell);
                        return;
                    }
                    if (e is Xamarin.Forms.Button button)
                    {
                        button.SendClicked();
                        return;
                    }
                    var tap = (e as View)?.GestureRecognizers.OfType<TapGestureRecognizer>().FirstOrDefault();
                    if (tap != null)
                    {
                        tap.SendTapped((View)e);
                        return;
                    }
                }
                Assert.Fail("nothing takes a tap on " + element);
            });
        }

        /// <summary>
        /// Waits until no view slides any more, as a user waits for the screen to settle, e.g.
        /// after the search moved to another step.
        /// </summary>
        public static void WaitForSlides()
        {
            TheApp.WaitUntil(() => !Sliding(Phone.CurrentPage), 30, "the slides");
            Thread.Sleep(100);
        }

        static bool Sliding(Element element)
        {
            return element != null && ((element as VisualElement)?.AnimationIsRunning("LayoutTo") == true || ((IElementController)element).LogicalChildren.Any(Sliding));
        }

        static bool IsWithin(Element element, Element ancestor)
        {
            for (var e = element; e != null; e = e.Parent)
            {
                if (e == ancestor)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Types text into the entry or search bar that shows placeholder, then presses return
        /// unless told not to.
        /// </summary>
        public static void Type(string placeholder, string text, bool pressReturn = true)
        {
            TheApp.WaitUntil(() =>
            {
                var input = Shown<InputView>(e => Placeholder(e) == placeholder);
                if (input != null)
                {
                    input.Text = text;
                    if (pressReturn)
                    {
                        (input as Entry)?.SendCompleted();
                        (input as ISearchBarController)?.OnSearchButtonPressed();
                    }
                }
                return input != null;
            }, 30, placeholder);
        }

        static string Placeholder(InputView input)
        {
            return (input as Entry)?.Placeholder ?? (input as SearchBar)?.Placeholder;
        }

        /// <summary>
        /// Holds a finger on the row that shows row, then taps action in the menu that comes up.
        /// </summary>
        public static void ChooseContextAction(string row, string action)
        {
            WaitToSee(row);
            Phone.Loop.Invoke(() =>
            {
                Element element = ShowingText(row);
                while (!(element is Cell))
                {
                    element = element.Parent;
                }
                ((IMenuItemController)((Cell)element).ContextActions.Single(m => m.Text == action)).Activate();
            });
        }

        /// <summary>
        /// The view named name inside the first shown T, e.g. a control without text.
        /// </summary>
        public static View Named<T>(string name) where T : Element
        {
            View named = null;
            TheApp.WaitUntil(() => (named = Shown<T>(e => true)?.FindByName<View>(name)) != null, 30, name);
            return named;
        }

        /// <summary>
        /// Presses the button of the dialog on screen that reads text.
        /// </summary>
        public static void Press(string text)
        {
            WaitForSlides();
            TheApp.WaitUntil(() => DialogButton(text) != null, 30, text);
            Phone.Loop.Invoke(() => DialogButton(text).PerformClick());
        }

        static Android.Widget.Button DialogButton(string text)
        {
            return Phone.DialogsShown().SelectMany(d => ((LinearLayout)d.View).Children.OfType<Android.Widget.Button>()).LastOrDefault(b => b.Text == text);
        }

        public static bool SeesDialog(string title)
        {
            return Phone.DialogsShown().Any(d => d.Title == title);
        }
    }
}
