/*
 * One proofreading finding as the checking service returns it: where it stands in the text
 * (Start, End), the bad word, its category and suggestions. Type and the highlight kind follow
 * from the category's base code. IsVisible and IsDismissed notify, since the panel's views filter
 * on them.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using Belvenix.Utils;
using Newtonsoft.Json;

namespace Belvenix.Models
{
    public class Category
    {
        public int id { get; set; }
        public string title { get; set; }
        public string base_category { get; set; }
        public string base_category_title { get; set; }
    }

    public class Suggestion
    {
        public string Code { get; set; }
        public string Replace { get; set; }
        public string Label { get; set; }
        public string Tooltip { get; set; }
        public string Level { get; set; }
        public bool IsVisible { get; set; } = true;
    }

    public class Error : INotifyPropertyChanged
    {
        /// <summary>The category's base code for each error type.</summary>
        public static readonly Dictionary<string, ErrorType> BaseCategories = new Dictionary<string, ErrorType>
        {
            { "SPL", ErrorType.Emlayi }, { "NVS", ErrorType.Nevise }, { "PNC", ErrorType.Neshane },
            { "EDT", ErrorType.Edit }, { "NUM", ErrorType.NUM }, { "MSV", ErrorType.MSVB },
        };

        public event PropertyChangedEventHandler PropertyChanged;
        void OnPropertyChanged(string name) => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));

        public int ID { get; set; }
        public int Start { get; set; }
        public int End { get; set; }
        public string BadWord { get; set; }
        public string Word { get; set; }
        public string Title { get; set; }
        public string Replace { get; set; }
        public string CorrectPhrase { get; set; }
        public string Code { get; set; }
        public Category Category { get; set; }
        public ObservableCollection<Suggestion> Suggestions { get; set; } = new ObservableCollection<Suggestion>();
        public Suggestion FirstSuggestion { get; set; }
        public ObservableCollection<string> Roots { get; set; } = new ObservableCollection<string>();
        public NHilightType ErrorHilightType { get; set; }

        private bool isVisible = true;
        public bool IsVisible
        {
            get => isVisible;
            set { if (isVisible != value) { isVisible = value; OnPropertyChanged(nameof(IsVisible)); } }
        }

        private bool isDismissed;
        public bool IsDismissed
        {
            get => isDismissed;
            set { if (isDismissed != value) { isDismissed = value; OnPropertyChanged(nameof(IsDismissed)); } }
        }

        /// <summary>An unknown or missing category counts as a spelling error.</summary>
        [JsonIgnore]
        public ErrorType Type =>
            Category?.base_category != null && BaseCategories.TryGetValue(Category.base_category, out var type) ? type : ErrorType.Emlayi;

        /// <summary>Approved-word findings get their own highlight, editorial ones a warning.</summary>
        public NHilightType GetErrorType() =>
            Type == ErrorType.MSVB ? NHilightType.Msvb : Type == ErrorType.Edit ? NHilightType.Warning : NHilightType.Normal;
    }

    public class FavoriteLogModel
    {
        public string Word { get; set; }
        public string Replace { get; set; }
        public List<string> PrevWords { get; set; }
        public List<string> NextWords { get; set; }
        public string Code { get; set; }
        public string CorrectnessType { get; set; }
    }
}
