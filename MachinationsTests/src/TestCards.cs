using System.Xml;
using Machinations.UserComponents;
using NUnit.Framework;

namespace MachinationsTests
{
    /// <summary>
    /// Editing a card deck and saving it.
    /// </summary>
    public class TestCards
    {
        [Test]
        public void TestRemovedCardLeavesOrder()
        {
            var cards = new Cards { Name = "Deck" };
            cards.CreateCardTemplate(true);
            cards.CurrentCard.Density = 2;
            // Choosing the second card stores the first, whose density put it in the order.
            cards.CreateCardTemplate(true);
            Assert.That(cards.Order.Count == 1);
            cards.RemoveCardTemplate("Card0");
            Assert.That(cards.GenerateXmlTemplate(new XmlDocument()).GetAttribute("order") == "");
        }

        [Test]
        public void TestRenamedCardSavedTwice()
        {
            var cards = new Cards { Name = "Deck" };
            cards.CreateCardTemplate(true);
            cards.CurrentCard.Density = 2;
            cards.CurrentCard.Name = "Renamed";
            cards.GenerateXmlTemplate(new XmlDocument());
            var element = cards.GenerateXmlTemplate(new XmlDocument());
            Assert.That(element.GetAttribute("order") == "0" && cards.Order.Count == 1 && cards.Order[0] == "Renamed");
        }

        [Test]
        public void TestRenamedCardRemoved()
        {
            var cards = new Cards { Name = "Deck" };
            cards.CreateCardTemplate(true);
            cards.CreateCardTemplate(false);
            // The name box writes the new name before "Remove card" is pressed.
            cards.CurrentCard.Name = "Renamed";
            cards.RemoveCardTemplate("Renamed");
            Assert.That(cards.TemplateNames.Count == 1 && cards.CurrentCard.Name == "Card1");
        }
    }
}
