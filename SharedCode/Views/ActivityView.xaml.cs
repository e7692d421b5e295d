/*
 * Shows a spinner: Start runs a loop that turns three arcs one, two and three full turns per
 * 1.5-second cycle until Stop sets a flag.
 */
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace SharedCode.Views {
    [XamlCompilation (XamlCompilationOptions.Compile)]
    public partial class ActivityView : ContentView {
        private bool _isCancelled;

        public ActivityView () {
            InitializeComponent ();
        }

        public void Start () {
            _isCancelled = false;
            AnimationLoop ();
        }

        public void Stop () {
            // The loop checks the flag only between cycles, so the current cycle finishes first.
            _isCancelled = true;
        }

        private async void AnimationLoop () {
            while (! _isCancelled) {
                // RotateTo takes absolute angles, so without this reset later cycles would not
                // spin.
                outsideArc.Rotation = 0;
                middleArc.Rotation = 0;
                insideArc.Rotation = 0;
                await Task.WhenAll (
                    outsideArc.RotateTo (360, 1500),
                    middleArc.RotateTo (720, 1500),
                    insideArc.RotateTo (1080, 1500)
                );
            }
        }
    }
}
