/*
 * Pool node view that shows the pool's resource counts inside its circular border as colored
 * numbers. InitShape builds the Border with a centered text block and takes the first per-color
 * snapshot of the counts. ModelOnChanged handles the model's Changed event by recounting and
 * redrawing through ColorInside, and setting ResourcesCount replaces the snapshot with a single
 * entry in the pool color. m_lastColoring is first assigned in InitShape, so InitShape has to run
 * before the model raises Changed or before ResourcesCount is set.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Machinations.FromFlash.machinations.model;
using Xceed.Wpf.Toolkit.PropertyGrid.Attributes;
using Color = System.Windows.Media.Color;
using FontStyles = System.Windows.FontStyles;
using Thickness = System.Windows.Thickness;
using TextAlignment = System.Windows.TextAlignment;
using ToolTip = System.Windows.Controls.ToolTip;
using VerticalAlignment = System.Windows.VerticalAlignment;

namespace Machinations.GUI
{
	public class PoolView : NodeView<Pool>
    {
        private TextBlock m_resourcesTextBlock;
        /// <summary>
        /// Per-color counts last drawn; ColorInside renders exactly this dictionary.
        /// </summary>
        private Dictionary<Color, int> m_lastColoring;
        public PoolView(Pool node)
            : base(node)
        {
            m_model.Changed += ModelOnChanged;
        }

        #region EventHandlers
        private void ModelOnChanged(object sender, EventArgs eventArgs)
        {
            var newColoring = GetResources().ToDictionary(pair => pair.Key, pair => pair.Value);
            if (!m_lastColoring.Equals(newColoring))
            {
                m_lastColoring = newColoring;
                ColorInside();
            }
        }

        #endregion

		#region properties

        [Browsable(false)]
		public int ResourcesCount
        {
            get
            {
                return m_model.Resources.Count;
            }
            set 
            {
                // The setter writes StartingResources while the getter reads the current Resources
                // list, so the two can differ; the display is reset to the value in the pool's own
                // color, e.g. 5 shows a single "5".
                m_model.StartingResources = value; 
                m_lastColoring = new Dictionary<Color, int>{{Model.Color, value}};
                ColorInside();
            }
        }

        #endregion

        #region methods

        public override void InitShape()
        {
            Border frame = new Border()
            {
                CornerRadius = new CornerRadius(this.Radius),
                Width = this.Radius,
                Height = this.Radius,
                Background = Brushes.Transparent,
                BorderBrush = new SolidColorBrush(m_model.Color),
                BorderThickness = new Thickness(m_model.Thickness)
            };
            m_uiElement = frame;
            // The first snapshot is taken here; ColorInside and ModelOnChanged both need it to be
            // non-null.
            m_lastColoring = GetResources();
            m_resourcesTextBlock = new TextBlock
                                   {
                                       HorizontalAlignment = HorizontalAlignment.Center,
                                       VerticalAlignment = VerticalAlignment.Center,
                                       TextAlignment = TextAlignment.Center,
                                       Background = ColorsUtils.ConnectionTextBrush
                                   };
            // The counts are drawn inside the circle itself.
            frame.Child = m_resourcesTextBlock;
            ColorInside();
        }

        private void ColorInside()
        {
            // Runs are rebuilt from scratch on each call.
            m_resourcesTextBlock.Inlines.Clear();
            if (m_lastColoring.Any())
            {
                foreach (var pair in m_lastColoring)
                {
                    // A comma follows every entry but the last, e.g. {Red:3, Blue:2} gives a red
                    // "3," then a blue "2"; keys are unique, so only the final pair matches
                    // Last().
                    var text = pair.Equals(m_lastColoring.Last()) ? pair.Value + "" : pair.Value + ",";
                    m_resourcesTextBlock.Inlines.Add(new System.Windows.Documents.Run
                                                     {
                                                         Text = text, 
                                                         Foreground = new SolidColorBrush(pair.Key)
                                                     });
                }
            }
            else
            {
                // With no counted resources the pool shows its Shotage as a negative number, e.g.
                // 4 gives "-4", and "0" when it is zero.
                var text = Model.Shotage != 0 ? "-" + Model.Shotage : "0";
                m_resourcesTextBlock.Inlines.Add(new System.Windows.Documents.Run
                                                 {
                                                     Text = text, 
                                                     Foreground = new SolidColorBrush(Model.Color)
                                                 });
            }
        }

        private Dictionary<Color, int> GetResources()
        {
            var resources = new Dictionary<Color, int>();
            Model.Resources.ForEach(resource =>
                                    {
                                        // Only resources whose Position is exactly 0.0 are
                                        // counted; all others are left out of the display.
                                        if (resource.Position == 0.0)
                                        {
                                            int count;
                                            // The first resource of a color adds it with 1 and
                                            // later ones increment it, e.g. red, red, blue gives
                                            // {red:2, blue:1}.
                                            if (resources.TryGetValue(resource.Color, out count))
                                            {
                                                resources[resource.Color]++;
                                            }
                                            else
                                            {
                                                resources.Add(resource.Color, 1);
                                            }
                                        }
                                    });
            return resources;
        }

        #endregion

	}
}
