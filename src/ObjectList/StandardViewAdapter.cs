using System.Collections.Generic;
using System.Windows.Forms;
using System;
using System.Drawing;
using AlneZo;

namespace ObjectList
{
	/// <summary>Hilfs-Klasse zur Verwaltung der ListView-/Attribut-Anzeige</summary>
	public abstract class StandardViewAdapter<DataType> : IViewAdapter<DataType>
	{
		private List<string> m_parameterList;

		/// <summary>Ctor with some parameters (DataType must be a class)</summary>
		public StandardViewAdapter(List<string> _parameterList)
		{
			// Copies the list, so later changes to the caller's list do not affect the adapter.
			m_parameterList = new List<string>(_parameterList);
		}
		
		/// <summary>Ctor with some parameters (DataType must be a class)</summary>
		public StandardViewAdapter(IEnumerable<string> _parameterList)
		{
			m_parameterList = new List<string>(_parameterList);
		}
		
		/// <summary>Ctor with all available parameters (DataType must be a class and must hold extended attributes)</summary>
		/// <param name="_parameterArray">Values whose names are used as parameter names</param>
		public StandardViewAdapter(Array _parameterArray)
		{
			// Used with enum values: each value's name becomes a parameter name, in declaration
			// order.
			m_parameterList = new List<string>(_parameterArray.Length);
			foreach (object value in _parameterArray)
				m_parameterList.Add(value.ToString());
		}

		/// <summary>Returns parameter name by parameter-index</summary> 
		public virtual string GetName(int _parameter)
		{
			// An out-of-range index gives an empty string; a negative index is not checked and
			// fails on the list access.
			if (_parameter < m_parameterList.Count)
				return (string)(AlneZo.multiLanguage._Text)m_parameterList[_parameter];
			return "";
		}

		/// <summary>Returns parameter value by parameter-index</summary> 
		public abstract string GetText(int _parameter);

		/// <summary>Returns a new adapter for the given object</summary> 
		public abstract IViewAdapter<DataType> Clone(DataType _object);

		/// <summary>Returns number of parameters</summary> 
		public virtual int GetCount()
		{
			return m_parameterList.Count;
		}
		
		/// <summary>Returns width to display a parameter</summary>
		public virtual int GetWidth(int _parameter)
		{
			// -1 is the default width; subclasses override it per column.
			return -1;
        }

        /// <summary>
        /// Returns true, if view-adapter forces using of Control by parameter-index
        /// </summary> 
        public virtual bool UseControl(int _parameter)
        {
            return false;
        }

        /// <summary>
        /// Returns the Control of type T mapped to _parameter parameter-index
        /// </summary> 
        public virtual Control CreateControl(int _parameter)
        {
            return null;
        }

        /// <summary>
        /// Returns true if control border is individual and not the standard border (adapter must control paint event)
        /// </summary> 
        public virtual bool DrawControlBorder(ref Color _color)
        {
            return false;
        }
        
        /// <summary>
        /// Updates the Control mapped to _parameter parameter-index
        /// </summary> 
        public virtual void UpdateControl(int _parameter, Control _control)
        { }

        /// <summary>
        /// Disposes the Control mapped to _parameter parameter-index
        /// </summary> 
        public virtual void DisposeControl(int _parameter, Control _control)
        { }
        
        /// <summary>
        /// Specifies default image index (index in imagelist of containing ListView
        /// </summary>
        public int ImageIndex
        {
            get
            {
                // Not virtual, so subclasses cannot change the default image index.
                return -1;
            }
        }

        /// <summary>
        /// Specifies default state image index (index in imagelist of containing ListView
        /// </summary>
        public int StateImageIndex
        {
            get
            {
                return -1;
            }
        }
	}
}
