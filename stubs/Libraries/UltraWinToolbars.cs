// Stand-in for Infragistics' UltraWinToolbars (outside library, not served by any registry): the
// toolbars manager over Windows Forms ToolStrips, with only the members frmKBViewer calls. The
// tools in a toolbar are instances of the manager's root tool with the same key: the root tool
// owns the shown item, its state and its events.
namespace Infragistics.Win.UltraWinToolbars
{
	using System;
	using System.Collections.Generic;
	using System.ComponentModel;
	using System.Drawing;
	using System.Linq;
	using System.Windows.Forms;

	public enum DockedPosition
	{
		Left,
		Right,
		Top,
		Bottom,
	}

	public enum ToolDisplayStyle
	{
		Default,
		ImageOnlyOnToolbars,
		TextOnlyAlways,
	}

	public delegate void ToolEventHandler(object sender, ToolEventArgs e);
	public delegate void ToolClickEventHandler(object sender, ToolClickEventArgs e);

	public class ToolEventArgs : EventArgs
	{
		public ToolEventArgs(ToolBase tool)
		{
			Tool = tool;
		}

		public ToolBase Tool { get; private set; }
	}

	public class ToolClickEventArgs : ToolEventArgs
	{
		public ToolClickEventArgs(ToolBase tool) : base(tool)
		{
		}
	}

	public class OptionSet
	{
		public OptionSet(string key)
		{
			Key = key;
		}

		public string Key { get; private set; }
	}

	public class AppearancesHolder
	{
		public Infragistics.Win.Appearance Appearance;
	}

	public class SharedProps
	{
		public string Caption;
		public string CustomizerCaption;
		public ToolDisplayStyle DisplayStyle;
		public readonly AppearancesHolder AppearancesSmall = new AppearancesHolder();
	}

	public class InstanceProps
	{
		public int Width;
	}

	public class ToolsCollection : List<ToolBase>
	{
		public ToolBase this[string key]
		{
			get { return Find(tool => tool.Key == key); }
		}
	}

	public abstract class ToolBase
	{
		protected ToolBase(string key)
		{
			Key = key;
		}

		public string Key { get; private set; }
		public readonly SharedProps SharedProps = new SharedProps();
		public readonly InstanceProps InstanceProps = new InstanceProps();
		internal UltraToolbarsManager Manager;
		internal ToolStripItem Item;

		protected abstract ToolStripItem CreateItem();

		/// <summary>
		/// Makes the shown item of this root tool for its instance in a toolbar.
		/// </summary>
		internal ToolStripItem Show(UltraToolbarsManager manager, ToolBase instance)
		{
			Manager = manager;
			// Each call replaces Item, so a root tool shown in two toolbars keeps only its last
			// item in step with Checked, Value or SelectedColor; Infragistics keeps every instance
			// of a tool in step.
			Item = CreateItem();
			Item.ToolTipText = SharedProps.Caption;
			Infragistics.Win.Appearance appearance = SharedProps.AppearancesSmall.Appearance;
			if (Item.Image == null && appearance != null && appearance.Image is int && manager.ImageListSmall != null)
				Item.Image = manager.ImageListSmall.Images[(int)appearance.Image];
			if (SharedProps.DisplayStyle == ToolDisplayStyle.TextOnlyAlways || Item.Image == null)
				Item.DisplayStyle = ToolStripItemDisplayStyle.Text;
			else
				Item.DisplayStyle = ToolStripItemDisplayStyle.Image;
			if (!(Item is ToolStripComboBox))
				Item.Text = SharedProps.Caption;
			if (instance.InstanceProps.Width > 0)
				Item.Width = instance.InstanceProps.Width;
			return Item;
		}
	}

	public class ButtonTool : ToolBase
	{
		public ButtonTool(string key) : base(key)
		{
		}

		protected override ToolStripItem CreateItem()
		{
			ToolStripButton button = new ToolStripButton();
			button.Click += delegate { OnClick(); };
			return button;
		}

		internal virtual void OnClick()
		{
			Manager.OnToolClick(this);
		}
	}

	public class StateButtonTool : ButtonTool
	{
		private bool isChecked;

		public StateButtonTool(string key, string optionSetKey) : base(key)
		{
			OptionSetKey = optionSetKey;
		}

		public string OptionSetKey;

		/// <summary>
		/// Checking a tool of an option set unchecks the others of its set.
		/// </summary>
		public bool Checked
		{
			get { return isChecked; }
			set
			{
				isChecked = value;
				if (Item != null)
					((ToolStripButton)Item).Checked = value;
				if (value && Manager != null && !String.IsNullOrEmpty(OptionSetKey))
					foreach (StateButtonTool other in Manager.Tools.OfType<StateButtonTool>())
						if (other != this && other.OptionSetKey == OptionSetKey && other.Checked)
							other.Checked = false;
			}
		}

		protected override ToolStripItem CreateItem()
		{
			ToolStripItem item = base.CreateItem();
			((ToolStripButton)item).Checked = isChecked;
			return item;
		}

		internal override void OnClick()
		{
			Checked = !Checked;
			base.OnClick();
		}
	}

	/// <summary>
	/// An editable drop-down of its value list. A change of Value, by code or by the user, raises
	/// the manager's ToolValueChanged.
	/// </summary>
	public class ComboBoxTool : ToolBase
	{
		private object value;

		public ComboBoxTool(string key) : base(key)
		{
		}

		public ValueList ValueList;

		public object Value
		{
			get { return value; }
			set
			{
				if (Convert.ToString(value) == Convert.ToString(this.value))
					return;
				this.value = value;
				if (Item != null && Item.Text != Convert.ToString(value))
					Item.Text = Convert.ToString(value);
				if (Manager != null)
					Manager.OnToolValueChanged(this);
			}
		}

		protected virtual IEnumerable<string> ListItems()
		{
			return ValueList == null ? new string[0] : ValueList.ValueListItems.Select(item => item.DisplayText);
		}

		protected override ToolStripItem CreateItem()
		{
			ToolStripComboBox combo = new ToolStripComboBox();
			combo.Items.AddRange(ListItems().ToArray());
			combo.SelectedIndexChanged += delegate { if (combo.SelectedItem != null) Value = combo.SelectedItem; };
			combo.KeyDown += delegate(object sender, KeyEventArgs e) { if (e.KeyCode == Keys.Enter) Value = combo.Text; };
			combo.Leave += delegate { Value = combo.Text; };
			return combo;
		}
	}

	/// <summary>
	/// A drop-down of the machine's font families.
	/// </summary>
	public class FontListTool : ComboBoxTool
	{
		public FontListTool(string key) : base(key)
		{
		}

		protected override IEnumerable<string> ListItems()
		{
			return FontFamily.Families.Select(family => family.Name);
		}
	}

	/// <summary>
	/// A button that shows its colour and lets the user pick another. A change of SelectedColor
	/// raises the manager's ToolValueChanged.
	/// </summary>
	public class PopupColorPickerTool : ToolBase
	{
		private Color selectedColor = Color.Black;

		public PopupColorPickerTool(string key) : base(key)
		{
		}

		public Color SelectedColor
		{
			get { return selectedColor; }
			set
			{
				if (value == selectedColor)
					return;
				selectedColor = value;
				if (Item != null)
					Item.Image = Swatch();
				if (Manager != null)
					Manager.OnToolValueChanged(this);
			}
		}

		private Image Swatch()
		{
			Bitmap swatch = new Bitmap(16, 16);
			using (Graphics graphics = Graphics.FromImage(swatch))
				graphics.Clear(selectedColor);
			return swatch;
		}

		protected override ToolStripItem CreateItem()
		{
			ToolStripButton button = new ToolStripButton(Swatch());
			button.Click += delegate
			{
				// A click opens the Windows Forms colour dialog, whereas the Infragistics tool
				// drops down its own colour popup.
				using (ColorDialog dialog = new ColorDialog())
				{
					dialog.Color = selectedColor;
					if (dialog.ShowDialog() == DialogResult.OK)
						SelectedColor = dialog.Color;
				}
			};
			return button;
		}
	}

	public class UltraToolbar
	{
		internal readonly ToolStrip Strip = new ToolStrip();

		public UltraToolbar(string key)
		{
			Key = key;
			Strip.GripStyle = ToolStripGripStyle.Hidden;
			Strip.Dock = DockStyle.None;
		}

		public string Key { get; private set; }
		public int DockedColumn;
		public int DockedRow;
		/// <summary>
		/// FloatingSize is only stored, and toolbars here never float; UltraToolbar uses it as the
		/// toolbar's size when the toolbar floats.
		/// </summary>
		public Size FloatingSize;
		public readonly ToolsCollection Tools = new ToolsCollection();

		public string Text
		{
			get { return Strip.Text; }
			set { Strip.Text = value; }
		}

		public bool Visible
		{
			get { return Strip.Visible; }
			set { Strip.Visible = value; }
		}
	}

	/// <summary>
	/// A side of the container where toolbars dock; it takes the height of the toolbars it shows.
	/// </summary>
	public class UltraToolbarsDockArea : FlowLayoutPanel
	{
		private DockedPosition dockedPosition;

		public UltraToolbarsDockArea()
		{
			AutoSize = true;
			AutoSizeMode = AutoSizeMode.GrowAndShrink;
		}

		public UltraToolbarsManager ToolbarsManager;

		public DockedPosition DockedPosition
		{
			get { return dockedPosition; }
			set
			{
				dockedPosition = value;
				Dock = (DockStyle)Enum.Parse(typeof(DockStyle), value.ToString());
			}
		}
	}

	public class UltraToolbarsManager : Component, ISupportInitialize
	{
		public UltraToolbarsManager(IContainer container)
		{
			container.Add(this);
		}

		public int DesignerFlags;
		public int ShowFullMenusDelay;
		public Control DockWithinContainer;
		public ImageList ImageListSmall;
		public readonly List<OptionSet> OptionSets = new List<OptionSet>();
		public readonly List<UltraToolbar> Toolbars = new List<UltraToolbar>();
		public readonly ToolsCollection Tools = new ToolsCollection();

		public event ToolClickEventHandler ToolClick;
		public event ToolEventHandler ToolValueChanged;

		internal void OnToolClick(ToolBase tool)
		{
			if (ToolClick != null)
				ToolClick(this, new ToolClickEventArgs(tool));
		}

		internal void OnToolValueChanged(ToolBase tool)
		{
			if (ToolValueChanged != null)
				ToolValueChanged(this, new ToolEventArgs(tool));
		}

		public void BeginInit()
		{
		}

		/// <summary>
		/// Shows the toolbars in the container's top dock area, by docked row and column.
		/// </summary>
		public void EndInit()
		{
			UltraToolbarsDockArea top = DockWithinContainer.Controls.OfType<UltraToolbarsDockArea>()
				.First(area => area.ToolbarsManager == this && area.DockedPosition == DockedPosition.Top);
			// Every toolbar goes into the top dock area, whereas Infragistics docks each toolbar
			// at its own DockedPosition. Tools are turned into items only here, so tools added to
			// a toolbar after EndInit are not shown, unlike in Infragistics.
			foreach (UltraToolbar toolbar in Toolbars.OrderBy(t => t.DockedRow).ThenBy(t => t.DockedColumn))
			{
				foreach (ToolBase instance in toolbar.Tools)
					toolbar.Strip.Items.Add(Tools[instance.Key].Show(this, instance));
				top.Controls.Add(toolbar.Strip);
			}
		}
	}
}
