/*
 * Imports a binary file made of consecutive records. Each record is a 14-byte PRCData block,
 * followed by 40 bytes of text only when bit 128 of its Info byte is set. PrcObject is a byte-fed
 * state machine that collects one record, decodes the group, detector and panel from it and
 * reports when the record is complete. PrcTextImporter resets it for each record, feeds it one
 * byte at a time, and turns each complete record with a nonzero group into an ElementText. A
 * record cut short by the end of the file is dropped.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.IO;
using AlneZo.DataClasses;
using Reports;
using Sylelia;


namespace AlneZo.TextImport
{
	
	/// <summary>
	/// Use per record: reset, call put until needBytes returns false, then read the getters.
	/// </summary>
	class PrcObject
	{
		/***************************************************************************************************************/
		/*   STRUKTUR FÜR ZUSATZTEXT														                       */
		/***************************************************************************************************************/


		[System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Sequential, Pack=1)]
		private struct PRCData
		{
			/// <summary>
			/// With Pack=1 there is no padding, so the fields take 1+1+1+1+2+1+4+1+2 = 14 bytes,
			/// matching PRCDATA_SIZE, and the buffer maps onto them in this order.
			/// </summary>
			public byte Info;               /* Steuergruppe/EDM/Stich                                   */
			public byte ZNr;                /* ZNr des Eintrags                                         */
			public byte MMNr;				/* MMNummer												 	*/
 			public byte MMTyp;              /* Typ des Eintrags MM/APZ/..                               */
			public UInt16 GruNr;              /* Hi/Lo-vertauscht                                         */
			public byte MelNr;
			public UInt32 SerNr;
			public byte Idx;                /* Index innerhalb der Gruppe                               */
			public UInt16 KopGruNr;           /* zugewiesene Gruppe                                       */
			
		};
		private const int SFINFO_STEUERGRU = 1; /* Eintrag ist Steuergruppe                                 */
		private const int SFINFO_EDM= 2; /* Eintrag ist EDM-Anmeldung                                */
		private const int SFINFO_KOPPLER= 4; /* zugewiesene Gruppe                                       */
		private const int SFINFO_STICH= 8; /* Stichmeldung                                             */
		private const int SFINFO_MELDAUSG= 16; /* Outputmelder                                             */
		/// <summary>
		/// Only this flag decides whether a 40-byte text block follows the data block.
		/// </summary>
		private const int SFINFO_ZUTEXT= 128; /* Eintrag hat einen Zusatztext                             */
		
		public const int ZUSATZTEXT_SIZE = 40;      /* Größe des Zusatztextes                                   */

		public const int PRCDATA_SIZE = 14; /* Länge des Datenblocks PRCData*/
		
		/// <summary>
		/// WANT_DATA collects the 14 data bytes, WANT_TEXT collects the 40 text bytes, and COMPLETE
		/// ignores further input.
		/// </summary>
		public const int STATE_WANT_DATA = 1;
		public const int STATE_WANT_TEXT = 2;
		public const int STATE_COMPLETE = 3;
		
		
		/// <summary>
		/// Text bytes are decoded with code page 850.
		/// </summary>
		System.Text.Encoding m_textEncoding;

		UInt16 m_gruppe = 0;
		byte m_melder = 0;
		byte m_zentrale = 0;
		

		int m_state = STATE_WANT_DATA;
		int m_length = 0;
		PRCData m_data;

		/// <summary>
		/// Both arrays are replaced in reset, so bytes from an earlier record never show through.
		/// </summary>
		byte[] m_buffer;
		
		byte[] m_text;
		
		public PrcObject()
		{
			m_textEncoding = System.Text.Encoding.GetEncoding(850);
			
			reset();
		}
		/// <summary>
		/// Example: with Info 128, bytes 1 to 14 fill the buffer and the 14th triggers decoding;
		/// bytes 15 to 54 fill the text, and the 54th completes the record. Without bit 128 the
		/// record completes after 14 bytes.
		/// </summary>
		public void put(byte _input)
		{
			switch(m_state)
			{
				case STATE_WANT_DATA:
					if(m_length < PRCDATA_SIZE)
					{
						m_buffer[m_length] = _input;
						m_length++;
					}
					
					// Tested after storing, so the 14th byte itself triggers decoding rather than
					// a 15th.
					if(m_length >= PRCDATA_SIZE)
					{
						// ok here do analyse of data
						
						auswerten();
						
						// evualation done
						if(withZusatzText())
						{
							m_state = STATE_WANT_TEXT;
							m_length = 0;
						}
						else
						{
							// data complete
							m_state = STATE_COMPLETE;
						}
					}
					break;
				case STATE_WANT_TEXT:
					if(m_length < ZUSATZTEXT_SIZE)
					{
						m_text[m_length] = _input;
						m_length++;
					}
					
					if(m_length >= ZUSATZTEXT_SIZE)
					{
						// data complete
						m_state = STATE_COMPLETE;
					}
					break;
				case STATE_COMPLETE:
					break;
				// An unknown state falls back to collecting data and discards the current byte.
				default:
					m_state = STATE_WANT_DATA;
					break;
			}
		}
		// return if the data is complete or data is needed
		public bool needBytes()
		{
			return m_state != STATE_COMPLETE;
		}
		
		public UInt16 getGruppe()
		{
			return m_gruppe;
		}
		public byte getMelder()
		{
			return m_melder;
		}
		public byte getZentrale()
		{
			return m_zentrale;
		}
		
		public bool isSteuerGrp()
		{
			return (m_data.Info & SFINFO_STEUERGRU) != 0;
		}
		
		public bool isKoppler()
		{
			return (m_data.Info & SFINFO_KOPPLER) != 0;
		}
		public bool isEdm()
		{
			return (m_data.Info & SFINFO_EDM) != 0;
		}
		public bool isStich()
		{
			return (m_data.Info & SFINFO_STICH) != 0;
		}
		public bool isMelderAusgang()
		{
			return (m_data.Info & SFINFO_MELDAUSG) != 0;
		}
		public bool withZusatzText()
		{
			return (m_data.Info & SFINFO_ZUTEXT) != 0;
		}
		
		public string getZusatzText()
		{
			// The whole 40-byte block is decoded; trailing NUL, tab, CR and LF are removed, so a
			// record without text, whose block is still the zero bytes from reset, yields an empty
			// string.
			string text = m_textEncoding.GetString(m_text);
			
			return text.TrimEnd(new char[]{'\0','\t','\r','\n'});
		}

		public void reset()
		{
			m_gruppe = 0;
			m_melder = 0;
			m_state = STATE_WANT_DATA;
			m_length = 0;
			m_data = new PRCData(); 
			m_buffer = new byte[PRCDATA_SIZE];
			
			m_text = new byte[ZUSATZTEXT_SIZE];
		}
		
		/// <summary>
		/// Chooses the fields by flags. Without SFINFO_STEUERGRU, a record without SFINFO_KOPPLER
		/// takes GruNr and MelNr, and one with it takes KopGruNr and detector 0. With
		/// SFINFO_STEUERGRU, SFINFO_KOPPLER or SFINFO_MELDAUSG selects KopGruNr, otherwise GruNr,
		/// and the detector is always 0. Group numbers pass through swap_hilo.
		/// </summary>
		private void auswerten()
		{
			m_data = Utils.buffer_to_struct<PRCData>(m_buffer);
		
			if ((m_data.Info  & SFINFO_STEUERGRU) == 0) 
			{
				if ((m_data.Info & SFINFO_KOPPLER) == 0) 
				{
					m_gruppe = Utils.swap_hilo(m_data.GruNr);
					m_melder = m_data.MelNr;
				} 
				else 
				{
					m_gruppe = Utils.swap_hilo(m_data.KopGruNr);
					m_melder = 0;
				}
			} 
			else 
			{
				if (((m_data.Info & SFINFO_KOPPLER) != 0) || ((m_data.Info & SFINFO_MELDAUSG) != 0))
				{
					m_gruppe = Utils.swap_hilo(m_data.KopGruNr);
					m_melder = 0;
				} 
				else 
				{
					m_gruppe = Utils.swap_hilo(m_data.GruNr);
					m_melder = 0;
				}
			}
			m_zentrale = m_data.ZNr;
			
		}
	}
	
	
	
	public class PrcTextImporter : ITextImport
	{
		#region ITextImport Members

		bool m_aborted = false;
		public string ImportFileDescriptionText
		{
			get 
		  	{
		  		
		  		return (string)(multiLanguage._Text)"Esser PRC Datei";	
		  		
		  	}
		}

		public string ImportFileExtension
		{
			get
		  	{
				return ".prc";
		  	}
		}

		public string ImportHint
		{
			get
		  	{
		  		XmlStringBuilder sBuilder = new XmlStringBuilder();
		  		sBuilder.XmlAppendFormat("<p>{0}</p>",
					(multiLanguage._Text)"#EsserImportHintPrc");

		  		return sBuilder.ToString();
		  	}
		}

		public List<ElementText> ImportTextElements(string _filename, ImportOptions _options)
		{
			bool eof = false;
			// Abort is tested only between records, so the record in progress is finished first.
			m_aborted = false;
			
			using FileStream fs = new FileStream(_filename, FileMode.Open,
				FileAccess.Read, FileShare.ReadWrite );

			
			List<ElementText> bag = new List<ElementText>();

			BinaryReader binRead = new BinaryReader(fs);

			
			
			PrcObject prcObj = new PrcObject();
			
			long bytesProcessed = 0;
				
			while (eof==false && m_aborted == false)
			{
				// Clears state and arrays so each record is decoded from scratch.
				prcObj.reset();
				
				while (prcObj.needBytes() == true)
				{
					// Comparing position with length keeps ReadByte from running past the end; a
					// partial record then sets eof and fails the completeness test below.
					if (binRead.BaseStream.Position < binRead.BaseStream.Length)
					{
						prcObj.put(binRead.ReadByte());
					}
					else
					{
						eof = true;
						break;
					}
				}
				if (prcObj.needBytes() == false) 	
				{
					// we have a complete object
					string text = "";
					// Records whose decoded group is 0 are skipped, whatever their text.
					if (prcObj.getGruppe() != 0)
					{
						UInt16 gruppe = prcObj.getGruppe();
						byte melder	= prcObj.getMelder();
						text = prcObj.getZusatzText();
						
						
						if((text.Length > 0 || (_options & ImportOptions.NoEmptyTextElements) == ImportOptions.NoOptions))
						{
							// Control-group records (SFINFO_STEUERGRU set) become DEV_AE, all
							// others DEV_GRPMELD.
							ElementText elm = new ElementText((EventCodes)254, prcObj.isSteuerGrp() ? DeviceType.DEV_AE : DeviceType.DEV_GRPMELD, 0, gruppe, melder, text);
							bag.Add(elm);
	
							// The count covers every byte since the last emitted element,
							// including bytes of skipped records.
							OnElementTextImported(new ElementTextImportedEventArgs(){ElementText=elm, BytesProcessed=(binRead.BaseStream.Position-bytesProcessed)});
							bytesProcessed=binRead.BaseStream.Position;
						}
					}
				}
			}
			return bag;
		}
		public void Abort()
		{
			m_aborted = true;
		}

		public event EventHandler<ElementTextImportedEventArgs> ElementTextImported;
		
		protected void OnElementTextImported(ElementTextImportedEventArgs e)
		{
			if(ElementTextImported != null)
				ElementTextImported(this, e);
		}
		
		#endregion
	}
}
