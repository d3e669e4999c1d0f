/*
 * Holds one order folder: its definition, its orders keyed by name, a string dictionary of custom
 * properties, and the state and progress values a polling thread updates. Id, Client, Year and
 * Consultant are not stored here but read and written through to the definition object, so every
 * holder of that definition sees the changes. Custom properties travel to and from an ICCFolder as
 * a BinaryFormatter byte array. Reading them back goes through a binder that admits only string
 * dictionary types. Failures in each serialization step are logged and turned into a null result
 * rather than thrown.
 */
using System;
using De.Torderel.CPWS.Framework.RZ.Enums;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using De.Torderel.CPWS.Framework.Utils.Logging;
using Torderel.CC.Interfaces;

namespace De.Torderel.CPWS.Framework.RZ
{
  public class RzFolder
  {
      private RzFolderDefinition _rzFolderDef = new RzFolderDefinition();
      private Dictionary<string, RzOrder> _rzOrders = new Dictionary<string, RzOrder>();
      private Dictionary<string, string> _customProperties = new Dictionary<string, string>();
      private int _currentProgress = 0;
      private RzFolderState _state;

      public RzFolderDefinition Definition
      {
          get { return _rzFolderDef; }
      }

      /// <summary>
      /// This replaces the empty definition from the field initializer, so the folder keeps a
      /// reference to the caller's instance and shares it.
      /// </summary>
      public RzFolder(RzFolderDefinition rzFolderDef)
      {
          _rzFolderDef = rzFolderDef;
      }

      public Dictionary<string, string> CustomProperties
      {
          get { return _customProperties; }
          set { _customProperties = value; }
      }

      public int? Id
      {
          get { return _rzFolderDef.Id; }
          set { _rzFolderDef.Id = value; }
      }

      public int Client
      {
          get { return _rzFolderDef.Client; }
          set { _rzFolderDef.Client = value; }
      }

      public int Year
      {
          get { return _rzFolderDef.Year; }
          set { _rzFolderDef.Year = value; }
      }

      public int Consultant
      {
          get { return _rzFolderDef.Consultant; }
          set { _rzFolderDef.Consultant = value; }
      }

      public Dictionary<string, RzOrder> Orders
      {
          get { return _rzOrders; }
      }

      public RzFolderState State
      {
          get { return _state; }
          set { _state = value; }
      }

      public int CurrentProgress
      {
          get { return _currentProgress; }
          set { _currentProgress = value; }
      }

      private Dictionary<string, string> GetCustomProperties(ICCFolder ccFolder)
      {
          try
          {
              // The "as" cast yields null when the stored object is not a string dictionary, so
              // callers get null both for a wrong type and for a logged failure.
              return DeserializeCustomProperties(ccFolder.GetCustomData()) as Dictionary<string, string>;
          }
          catch (Exception ex)
          {
              LoggingService.Log(LogLevelEnum.LOG_ERROR, "RzFolder.GetCustomProperties failed " + ex.Message);
          }
          return null;
      }

      private void SetCustomProperties(ICCFolder ccFolder, object props)
      {
          try
          {
              ccFolder.SetCustomData(SerializeCustomProperties());
          }
          catch (Exception ex)
          {
              LoggingService.Log(LogLevelEnum.LOG_ERROR, "RzFolder.SetCustomProperties failed " + ex.Message);
          }
      }

      private object DeserializeCustomProperties(byte[] mem)
      {
          try
          {
              using (System.IO.MemoryStream ms = new System.IO.MemoryStream(mem))
              {
                  BinaryFormatter bf = new BinaryFormatter();
                  bf.Binder = new CustomPropertiesBinder();
                  // If the stream names a type outside the binder's list, BindToType throws
                  // SerializationException; the catch below logs it and returns null.
                  return bf.Deserialize(ms);
              }
          }
          catch (Exception ex)
          {
              LoggingService.Log(LogLevelEnum.LOG_ERROR, "RzFolder.DeserializeCustomProperties failed : " + ex.Message);
              return null;
          }
      }

      public byte[] SerializeCustomProperties()
      {
          try
          {
              using (System.IO.MemoryStream ms = new System.IO.MemoryStream())
              {
                  BinaryFormatter bf = new BinaryFormatter();
                  // Only this folder's _customProperties dictionary is written, which is the shape
                  // GetCustomProperties accepts back.
                  bf.Serialize(ms, _customProperties);
                  return ms.ToArray();
              }
          }
          catch (Exception ex)
          {
              LoggingService.Log(LogLevelEnum.LOG_ERROR, "RzFolder.SerializeCustomProperties failed : " + ex.Message);
              return null;
          }
      }

      /// <summary>
      /// Writes each character and its numeric code to the console, one line per character, for
      /// example "A : 65"; null text throws.
      /// </summary>
      public void DumpEachCharacter(string text)
      {
          foreach (char c in text.ToCharArray())
          {
              System.Console.WriteLine(string.Format("{0} : {1}", c, Convert.ToInt32(c)));
          }
      }

      // only the types making up a string dictionary may be read back
      private sealed class CustomPropertiesBinder : SerializationBinder
      {
          /// <summary>
          /// The default string comparer's type is listed because a Dictionary&lt;string,string&gt;
          /// serializes its comparer along with its entries.
          /// </summary>
          private static readonly Type[] AllowedTypes = new Type[]
          {
              typeof(Dictionary<string, string>),
              typeof(KeyValuePair<string, string>),
              typeof(KeyValuePair<string, string>[]),
              typeof(string),
              EqualityComparer<string>.Default.GetType()
          };

          public override Type BindToType(string assemblyName, string typeName)
          {
              // With false as the second argument, GetType returns null instead of throwing when
              // the name can't be resolved. That null, and any resolved type not in AllowedTypes,
              // both end in the exception below.
              Type type = Type.GetType(typeName + ", " + assemblyName, false);
              if (type == null || Array.IndexOf(AllowedTypes, type) < 0)
                  throw new SerializationException("unexpected type in custom properties : " + typeName);
              return type;
          }
      }

  }

} // end namespace
