using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;

namespace Machinations.WPF
{
    /// <summary>
    /// Edits the order of a deck: one card name per card, so a repeated name is another copy.
    /// </summary>
    public partial class CardsOrderEditor
    {
        private readonly ObservableCollection<string> m_cards;

        public CardsOrderEditor(List<string> cards, List<string> names)
        {
            // A copy is edited, so Cancel leaves the deck's order as it was.
            m_cards = new ObservableCollection<string>(cards);
            InitializeComponent();
            CardsListBox.ItemsSource = m_cards;
            // Names are picked from the deck's cards, so only existing cards can be added.
            NameComboBox.ItemsSource = names;
        }

        /// <summary>
        /// The edited order; read it only after ShowDialog returned true.
        /// </summary>
        public IEnumerable<string> Cards => m_cards;

        private void AddClick(object sender, RoutedEventArgs e)
        {
            if (NameComboBox.Text != "") m_cards.Add(NameComboBox.Text);
        }

        private void RemoveClick(object sender, RoutedEventArgs e)
        {
            if (CardsListBox.SelectedIndex >= 0) m_cards.RemoveAt(CardsListBox.SelectedIndex);
        }

        private void UpClick(object sender, RoutedEventArgs e)
        {
            MoveSelected(-1);
        }

        private void DownClick(object sender, RoutedEventArgs e)
        {
            MoveSelected(1);
        }

        private void MoveSelected(int by)
        {
            int index = CardsListBox.SelectedIndex;
            if (index < 0 || index + by < 0 || index + by >= m_cards.Count) return;
            m_cards.Move(index, index + by);
            CardsListBox.SelectedIndex = index + by;
        }

        private void OkClick(object sender, RoutedEventArgs e)
        {
            // Setting DialogResult closes the window and makes ShowDialog return true.
            DialogResult = true;
        }
    }
}
