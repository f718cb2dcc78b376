using CALDAZA.UI.Mobile.Utility;
using Xamarin.Forms;

namespace CALDAZA.UI.Mobile.Behaviors
{
    /// <summary>
    /// Rates the password as it is typed. The pages bind their requirement checklist to <see cref="strength"/>
    /// through the BooleanTo…Converter types.
    /// </summary>
    public class PasswordStrengthValidatorBehavior : Behavior<Entry>
    {
        private static readonly BindablePropertyKey strengthPropertyKey = BindableProperty.CreateReadOnly("strength", typeof(Strength), typeof(PasswordStrengthValidatorBehavior), default(Strength));
        public static readonly BindableProperty strengthProperty = strengthPropertyKey.BindableProperty;

        public Strength strength
        {
            get { return (Strength)GetValue(strengthProperty); }
            private set { SetValue(strengthPropertyKey, value); }
        }

        protected override void OnAttachedTo(Entry bindable)
        {
            base.OnAttachedTo(bindable);
            bindable.TextChanged += HandleTextChanged;
            this.strength = new Strength(bindable.Text);
        }

        void HandleTextChanged(object sender, TextChangedEventArgs e)
        {
            this.strength = new Strength(e.NewTextValue);
        }

        protected override void OnDetachingFrom(Entry bindable)
        {
            bindable.TextChanged -= HandleTextChanged;
            base.OnDetachingFrom(bindable);
        }

        /// <summary>
        /// The rating of a password: the requirements it meets, marked as
        /// <see cref="Validator.isValidPasswordCheck"/> marks them ("-TS" too short, "-LC" lowercase, "-UC" uppercase,
        /// "-NC" number, "-SC" special character).
        /// </summary>
        public struct Strength
        {
            internal Strength(string password)
            {
                this.Marks = Validator.isValidPasswordCheck(password ?? string.Empty);
            }

            public string Marks { get; }

            /// <summary>
            /// Whether a bound strength meets the requirement of a mark ("-TS": long enough).
            /// </summary>
            internal static bool Meets(object value, string mark)
            {
                var marks = value is Strength s ? s.Marks : null;
                return marks != null && (mark == "-TS" ? !marks.Contains(mark) : marks.Contains(mark));
            }
        }
    }
}
