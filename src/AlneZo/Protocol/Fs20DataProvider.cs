/*
 * Builds the configuration data for the FS20 protocol. It takes the general record from the base
 * class, changes its protocol, serial and address fields, and writes it back to bytes. It also
 * builds a table that translates external event codes to internal ones. Other overrides list the
 * event codes, text placeholders and device types this protocol offers, say that a plan number and
 * a time zone are needed, and give the default text rule.
 */
using static IntelHexComm.Structures.Kdf;
using AlneZo.KdfInterpreter;
using AlneZo.Support;
using AlneZo.DataClasses;
using Sylelia;

namespace AlneZo.Protocol {
  public class Fs20DataProvider : ProtocolSpecificDataProvider {

    public override byte[] GetTkdAllgemein() {
      // The base buffer is turned into a struct so that single fields can be set by name. Every
      // field not assigned below keeps the value the base class gave it.
      TKDAllgemein allgemein = Utils.buffer_to_struct<TKDAllgemein>(base.GetTkdAllgemein());

      allgemein.Protocol = 44; //Proprietär
      // Serial line speed in baud, used with the parity value set next.
      allgemein.SIObaud = 9600;
      allgemein.SIOparity = 110; //FS20

      allgemein.IMTAddress = 1;

      //Erstmeldungen an alle eBUS-Gruppen
      allgemein.dummy[3] |= 0x10;

      // The struct is passed by ref to the serializer, which gives back a byte buffer in the same
      // layout the base method returned. The earlier OR on dummy[3] changes only that one bit and
      // leaves the other bits of the byte as the base set them.
      return Utils.struct_to_buffer<TKDAllgemein>(ref allgemein);
    }

    public override byte[] GetTkdCode() {
      // Fourteen entries. In each one the internal code has the same value as the external code,
      // for example 0x0013 and 19, except the last, where 0xFFFF maps to 255. No other external
      // codes are listed.
      KdfHelper.CodeTableEntry[] table = { 
          new KdfHelper.CodeTableEntry { ExternCode = 0x0000, InternCode = 0 } //Test
        , new KdfHelper.CodeTableEntry { ExternCode = 0x0001, InternCode = 1 } //Brand
        , new KdfHelper.CodeTableEntry { ExternCode = 0x0003, InternCode = 3 } //Überwachungsbereichsalarm
        , new KdfHelper.CodeTableEntry { ExternCode = 0x0004, InternCode = 4 } //Handauslösung
        , new KdfHelper.CodeTableEntry { ExternCode = 0x0013, InternCode = 19 } //Offen (Steuereingang hoch)
        , new KdfHelper.CodeTableEntry { ExternCode = 0x0025, InternCode = 37 } //IM fehlt (Übergang Betrieb aus)
        , new KdfHelper.CodeTableEntry { ExternCode = 0x0026, InternCode = 38 } //IM im Betrieb (Übergang Betrieb ein)
        , new KdfHelper.CodeTableEntry { ExternCode = 0x002C, InternCode = 44 } //FS20
        , new KdfHelper.CodeTableEntry { ExternCode = 0x002F, InternCode = 47 } //FS20 entriegelt
        , new KdfHelper.CodeTableEntry { ExternCode = 0x0030, InternCode = 48 } //FS20 verriegelt
        , new KdfHelper.CodeTableEntry { ExternCode = 0x0033, InternCode = 51 } //Test AUS
        , new KdfHelper.CodeTableEntry { ExternCode = 0x005C, InternCode = 92 } //VDS Test ein
        , new KdfHelper.CodeTableEntry { ExternCode = 0x005D, InternCode = 93 } //VDS Test aus
        , new KdfHelper.CodeTableEntry { ExternCode = 0xFFFF, InternCode = 255 } //Ion. über
      };
      // The helper turns the entry array into the byte form this override returns.
      return KdfHelper.BuildCodeTable(table);
    }

    public override System.Collections.Generic.List<EventCodes> GetSupportedEventCodes() {
      // A new list is built on each call, so a caller that changes it does not affect later calls.
      return new System.Collections.Generic.List<EventCodes>(new EventCodes[] {
          EventCodes.Alle_Ereignisse
        , default(EventCodes)
        , EventCodes.GasAlarme
        , EventCodes.Störungen
        , EventCodes.Abschaltungen
        , EventCodes.TechnischeMeldungen
        , EventCodes.Voralarme
        , EventCodes.Aktivierungen
        , EventCodes.Informationen
        , EventCodes.TestModi
        , EventCodes.TestAktivierungen
        , EventCodes.ErstAlarmZmaZga
      });
    }

    public override System.Collections.Generic.List<Placeholder> GetSupportedTextPlaceholder() {
      return new System.Collections.Generic.List<Support.Placeholder>(new Placeholder[] {
          Placeholder.RelaisAndZaehler
        , Placeholder.AddressText
        , Placeholder.ObjectText
        , Placeholder.ElementText
        , Placeholder.EventText
        , Placeholder.TypeText
        , Placeholder.ParentText
        , Placeholder.GrandparentText
        , Placeholder.EventTime
        , Placeholder.EventDate
        , Placeholder.SystemTime
        , Placeholder.SystemDate
        , Placeholder.HexCode
        , Placeholder.ElementIdHost
        , Placeholder.ElementIdSequenceNo
      });
    }

    public override System.Collections.Generic.List<DeviceType> GetSupportedDeviceTypes() {
      // Fifteen device types, built as a fresh list on each call like the lists above.
      return new System.Collections.Generic.List<DataClasses.DeviceType>(new DeviceType[] { DeviceType.DEV_GRPMELD
        , DeviceType.DEV_COM
        , DeviceType.DEV_AREA
        , DeviceType.DEV_BEREICH
        , DeviceType.DEV_OUT
        , DeviceType.DEV_IN
        , DeviceType.DEV_UE
        , DeviceType.DEV_BFST
        , DeviceType.DEV_LOESCH
        , DeviceType.DEV_AK
        , DeviceType.DEV_AKKU
        , DeviceType.DEV_NETZ
        , DeviceType.DEV_NETW
        , DeviceType.DEV_LOOP
        , DeviceType.DEV_SIEMENS_GRP
      });
    }

    /// <summary>
    /// Always true for this protocol.
    /// </summary>
    public override bool ProtocolNeedsPlannumber {
      get { return true; }
    }

    /// <summary>
    /// Always true for this protocol.
    /// </summary>
    public override bool ProtocolNeedsTimezone {
      get { return true; }
    }

    public override string DefaultTextRule {
      get {
        // The same constant is returned on every read: three bracketed tokens separated by single
        // spaces.
        return "[C] [A] [E]";
      }
    }
  }
}
