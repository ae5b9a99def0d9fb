using System.Xml;
using System.Windows.Forms;
using System.Collections;
using System.Drawing;
using System.Drawing.Text;
using Parameters;

namespace DataToolBox
{
    /// <summary>
    /// Some edition modes for the SeriesEditor panel
    /// </summary>
    public enum SeriesEditorModes {None, DTBForm, HTML};


    /// <summary>
    /// A panel intended to display series information.
    /// </summary>
    public class SeriesEditor : Panel
	{
		private SeriesEditorModes CurrentMode;
		private XmlNode CurrentSeries;
		private GeneralManager Manager;
		private DataManager Model;
		private Hashtable mySettings;

		//Series name editing zone
		BaseParameter SeriesName;
		//Series index navigation panel
		SeriesIndex IndexPnl;
		//Item editing form
		ItemEditor DTBForm;
		XmlNode OldItem;

		private XmlNode OldSeries;
		private bool name_changed;

		private void NameChanged(object sender, ParameterValueChangedEventArgs e)
		{
			if (CurrentSeries.Attributes["NAME"].Value != e.NewValue)
				name_changed = true;
		}
		//event handling function for series change
		private void IndexChangedHandler(object sender, IndexChangedEventArgs e)
		{
			//Save old ItemEditor contents
			if (DTBForm.Item != null)
			{
				Manager.StartUserOperation("Edit item at index " + e.PreviousIndex + " in " + Model.GetNodeTypeDescription(Series));
				if (DTBForm.SaveChanges() > 0)
				{
					Manager.EditItem(DTBForm.Item, OldItem);
					Manager.EndUserOperation();
				}
				else Manager.CancelUserOperation();
			}
			DTBForm.Item = e.NewItem;
			if (e.NewItem != null)
				OldItem = e.NewItem.CloneNode(false);
			else
				OldItem = null;
		}
			
		//Builds the Main Form, data contents are not filled
		private void BuildForm()
		{
			Controls.Clear();
			if (CurrentSeries != null)
			{
				if ((CurrentMode != SeriesEditorModes.HTML))
						BuildDTBForm();
				else 
						BuildHTML();
			}
		}

		private void UpdateForm()
		{
			if ((CurrentSeries != null) && (CurrentMode != SeriesEditorModes.HTML))
				UpdateDTBForm();
		}



		private void BuildDTBForm()
		{
			IndexPnl = new SeriesIndex(Model, Series);
			IndexPnl.Dock = DockStyle.Top;
			IndexPnl.IndexChanged += new IndexChangedEventHandler(IndexChangedHandler);
			IndexPnl.RefreshIndexes();

			SeriesName.Value = DataSource.GetAttrValue(CurrentSeries, "NAME");
			Controls.Add(DTBForm);
			Controls.Add(IndexPnl);
			Controls.Add(SeriesName.FormControl);
		}

		private void BuildHTML()
		{
		}

		private void UpdateDTBForm()
		{
			SeriesName.Value = DataSource.GetAttrValue(CurrentSeries, "NAME");
			IndexPnl.RefreshIndexes();
			DTBForm.RefreshForm();
		}
		private void UpdateHTML()
		{
		}

		// Public declarations


		#region SeriesEditor Control constructors

		/// <summary>
		/// Build a SeriesEditor control.
		/// </summary>
		public SeriesEditor(ToolInterfaces.IDataManager GMan)
		{
			try
			{
				Manager = (GeneralManager)GMan;
				CurrentSeries = null;
				name_changed = false;

				SeriesName = new BaseParameter();
				SeriesName.FormControl.Dock = DockStyle.Top;
				SeriesName.FormControl.Font = new Font("Arial", 16F);
				SeriesName.ValueChanged += new ParameterValueChangedEventHandler(NameChanged);

				// Receive user profile for attribute names.
				DTBForm = new ItemEditor(GMan);
				DTBForm.UserSettings = Manager.Container.UserProfileForAttributes;
				DTBForm.Dock = DockStyle.Fill;

				CurrentMode = SeriesEditorModes.DTBForm;

			}
			catch
			{
				Dispose(true);
				throw;
			}
		}
		#endregion




		#region SeriesEditor Control Properties


		/// <summary>
		/// Gets or sets the display mode (DTBForm, HTML...).
		/// </summary>
		public SeriesEditorModes DisplayMode
		{
			get
			{
				return CurrentMode;
			}
			set
			{
				if (value != CurrentMode)
				{
					CurrentMode = value; 
					BuildForm();
				}
			}
		}


		/// <summary>
		/// Universal Xml series representation.
		/// </summary>
		public XmlNode Series
		{
			get
			{
				return CurrentSeries;
			}
			set
			{
				if (CurrentSeries != value)
				{
					DataManager DModel = Manager.GetItemSource(value);
					if (DModel != null)
					{
						CurrentSeries = value;
						name_changed = false;
						OldSeries = value.CloneNode(false);
						Model = DModel;
						SeriesName.DisplayOnly = DModel.IsReadOnly(value);
						BuildForm();
					}
				}
				else UpdateForm();
			}
		}

		/// <summary>
		/// Get or set the user settings for embedded parameters.
		/// </summary>
		public Hashtable UserSettings
		{
			get
			{
				return mySettings;
			}
			set
			{
				mySettings = value;
			}
		}

		#endregion

		#region SeriesEditor control methods

		/// <summary>
		/// Save the value entered into the form fields into the xmldata.
		/// </summary>
		public int SaveChanges()
		{
			Manager.StartUserOperation("Edit item at index " + IndexPnl.IndexValue + " in " + Model.GetNodeTypeDescription(Series));

			int change_count = DTBForm.SaveChanges();
			if (change_count > 0)
			{
				Manager.EditItem(DTBForm.Item, OldItem);
				Manager.EndUserOperation();
			}
			else Manager.CancelUserOperation();

			if (name_changed)
			{
				XmlAttribute myAttr = CurrentSeries.Attributes["NAME"]; 
				Manager.StartUserOperation("Edit name of series " + myAttr.Value);
				myAttr.Value = SeriesName.Value;
				Manager.EditItem(CurrentSeries, OldSeries);
				Manager.EndUserOperation();

			}
			return change_count;
		}


		/// <summary>
		/// Rebuilds the form.
		/// </summary>
		public void RefreshForm()
		{
			this.BuildForm();
		}

		#endregion

		public new bool Focus()
		{
			// Set focus on the series name field.
			return this.SeriesName.FormControl.Focus();
		}
	}
}
