/*
 * Holds the editable configuration of a pressure-regulating device. cREPiTEXNetSensorProperties
 * carries the calibration of one sensor. cREPiTEXNetProperties groups the device-level settings,
 * two such sensor objects, a feed-and-bleed block and the approval check flags.
 * cREPiTEXNetFeedBleed carries the valve and regulator tuning, and can be flattened to a byte
 * array and read back in a fixed field order. Value setters raise PropertyChanged only when the
 * new value differs. Setters of nested objects pass the incoming object and the existing instance
 * to cDataCopy.CopyAllTo and never replace the field. Notifications are marshalled through
 * ISynchronizeInvoke when a handler needs another thread.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.ComponentModel;
using System.Windows.Forms;
using System.Runtime.Serialization.Formatters.Binary;
using System.Xml.Serialization;
using System.IO;
using System.Reflection;
using LandaTra;
using QuadraticInterpolation;
using OBMETIA.Tools;

namespace DorsaTra
{
	/// <summary>
	/// Event arguments with no data of their own; a handler learns nothing beyond the sender.
	/// </summary>
	public class REPiTEXNetEventArgs : EventArgs 
	{
		public REPiTEXNetEventArgs()
		{
		}
	}

	/// <summary>
	/// Configurações de sensor de pressão para REPiTEXNet
	/// </summary>
	[Serializable]
	public class cREPiTEXNetSensorProperties : cPressureSensorConfiguration
	{
		/// <summary>
		/// Backing fields for the sensor calibration. Each setter below assigns and notifies only
		/// when the value differs, so writing the same value raises nothing. NotifyPropertyChanged
		/// is not defined in this class and comes from cPressureSensorConfiguration.
		/// </summary>
		protected Int32 _ZeroRaw;

		protected double _Temperature;
		protected double _TemperatureCoef;

		protected double _Zero;
		protected double _PositiveFactor;
		protected double _NegativeFactor;

		protected UInt32 _Flags;
		protected byte _InterpolationParts;
		/// <summary>
		/// Created in the constructor, and its setter never reassigns it, so the getter keeps
		/// returning that same instance.
		/// </summary>
		protected cThermalCompensationProperties _ThermalCompensationProperties;

		/// <summary>
		/// Zero do valor RAW
		/// </summary>
		[DisplayName("Zero do valor RAW")]
		public Int32 ZeroRaw
		{
			get
			{
				return _ZeroRaw;
			}
			set
			{
				if (value != _ZeroRaw)
				{
					_ZeroRaw = value;
					NotifyPropertyChanged("ZeroRaw");
				}
			}
		}

		[DisplayName("Temperatura de ajuste")]
		public double Temperature
		{
			get
			{
				return _Temperature;
			}
			set
			{
				// The double comparison is exact: any difference, however small, counts as a
				// change. NaN never equals itself, so assigning NaN assigns and notifies on every
				// write.
				if (value != _Temperature)
				{
					_Temperature = value;
					NotifyPropertyChanged("Temperature");
				}
			}
		}

		[DisplayName("Coeficiente de temperatura")]
		public double TemperatureCoef
		{
			get
			{
				return _TemperatureCoef;
			}
			set
			{
				if (value != _TemperatureCoef)
				{
					_TemperatureCoef = value;
					NotifyPropertyChanged("TemperatureCoef");
				}
			}
		}

		/// <summary>
		/// Zero da curva
		/// </summary>
		[DisplayName("Zero da curva")]
		public double Zero
		{
			get
			{
				return _Zero;
			}
			set
			{
				if (value != _Zero)
				{
					_Zero = value;
					NotifyPropertyChanged("Zero");
				}
			}
		}


		/// <summary>
		/// Fator de compensação positiva
		/// </summary>
		[DisplayName("Fator de correção positivo")]
		public double PositiveFactor
		{
			get
			{
				return _PositiveFactor;
			}
			set
			{
				if (value != _PositiveFactor)
				{
					_PositiveFactor = value;
					NotifyPropertyChanged("PositiveFactor");
				}
			}
		}

		/// <summary>
		/// Fator de compensação negativa
		/// </summary>
		[DisplayName("Fator de correção negativo")]
		public double NegativeFactor
		{
			get
			{
				return _NegativeFactor;
			}
			set
			{
				if (value != _NegativeFactor)
				{
					_NegativeFactor = value;
					NotifyPropertyChanged("NegativeFactor");
				}
			}
		}

		[DisplayName("Flags")]
		public UInt32 Flags
		{
			get
			{
				return _Flags;
			}
			set
			{
				if (value != _Flags)
				{
					_Flags = value;
					NotifyPropertyChanged("Flags");
				}
			}
		}


		/// <summary>
		/// Quantidade de partes da representação quadrática 
		/// </summary>
		[DisplayName("Quantidade de curvas interpoladas")]
		public byte InterpolationParts
		{
			get
			{
				return _InterpolationParts;
			}
			set
			{
				// A byte, so the count set here ranges from 0 to 255.
				if (value != _InterpolationParts)
				{
					_InterpolationParts = value;
					NotifyPropertyChanged("InterpolationParts");
				}
			}
		}


		/// <summary>
		/// Propriedades de comensação de temperatura
		/// </summary>
		[DisplayName("Compensação térmica")]
		public cThermalCompensationProperties ThermalCompensationProperties
		{
			get
			{
				return _ThermalCompensationProperties;
			}
			set
			{
				// The incoming object and the current instance are both handed to
				// cDataCopy.CopyAllTo; the field is left pointing at the object made in the
				// constructor, so existing references to it stay valid.
				cDataCopy.CopyAllTo(value, _ThermalCompensationProperties);
			}
		}

		/// <summary>
		/// Partes da interpolação
		/// </summary>
		public SafeBindingList<cQuadraticPart> QInterpolationParts { get; set; }

		/// <summary>
		/// Runs the base constructor first, then creates the interpolation list and the
		/// thermal-compensation object, so neither getter returns null right after construction.
		/// </summary>
		public cREPiTEXNetSensorProperties() : base()
		{
			// QInterpolationParts, unlike ThermalCompensationProperties, has a plain auto setter,
			// so assigning it replaces the list reference outright.
			this.QInterpolationParts = new SafeBindingList<cQuadraticPart>();
			_ThermalCompensationProperties = new cThermalCompensationProperties();
		}
	}

	/// <summary>
	/// Device-level settings with its own INotifyPropertyChanged implementation. Owner is marked
	/// NonSerialized, so after deserialization it is null and NotifyPropertyChanged falls back to
	/// each handler's own target for thread marshalling.
	/// </summary>
	[Serializable]
	public class cREPiTEXNetProperties : INotifyPropertyChanged
	{
		/// <summary>
		/// Dono deste objeto
		/// </summary>
		[NonSerialized]
		[SkipProperty]
		public object Owner;

		#region Propriedades
		/// <summary>
		/// Número de série
		/// </summary>
		protected string _SerialNumber;

		/// <summary>
		/// Modelo
		/// </summary>
		protected string _Model;

		/// <summary>
		/// Versão
		/// </summary>
		protected string _Version;

		/// <summary>
		/// Setpoint 
		/// </summary>
		protected Single _Setpoint;

		/// <summary>
		/// Calibração do sensor de pressão local
		/// </summary>
		protected cREPiTEXNetSensorProperties _LocalSensorProperties;

		/// <summary>
		/// Calibração do sensor de pressão remoto
		/// </summary>
		protected cREPiTEXNetSensorProperties _RemoteSensorProperties;

		/// <summary>
		/// Configurações de feed e bleed
		/// </summary>
		protected cREPiTEXNetFeedBleed _FeedBleedConfig;

		/// <summary>
		/// Protocolo de comunicação ModBus/Bacnet
		/// </summary>
		protected Int32 _Protocol;

		/// <summary>
		/// Configuração de sensores
		/// </summary>
		protected Int32 _SensorsConfiguration;

		/// <summary>
		/// Offset de temperatura
		/// </summary>
		protected Single _TemperatureOffset;

		/// <summary>
		/// Baudrate
		/// </summary>
		protected Int32 _Baudrate;


		/// <summary>
		/// Este campo serve como um verificador para garantir que o ajuste positivo foi feito
		/// </summary>
		private bool _PositiveAdjustOK;

		/// <summary>
		/// Este campo serve como um verificador para garantir que o ajuste negativo foi feito
		/// </summary>
		protected bool _NegativeAdjustOK;

		/// <summary>
		/// Este campo serve como um verificador para garantir que a calibração positiva foi feita
		/// </summary>
		protected bool _PositiveCalibrationOK;

		/// <summary>
		/// Este campo serve como um verificador para garantir que a calibração negativa foi feita
		/// </summary>
		protected bool _NegativeCalibrationOK;

		/// <summary>
		/// Verificador de aprovação do TEX-NET
		/// </summary>
		protected bool _Approved;


		#endregion

		#region Propriedades públicas

		/// <summary>
		/// Número de série.
		/// </summary>
		[DisplayName("Número de série")]
		public string SerialNumber
		{
			get
			{
				return _SerialNumber;
			}
			set
			{
				// String != compares content, so assigning an equal string from another instance
				// raises no notification, while a change to or from null does.
				if (value != _SerialNumber)
				{
					_SerialNumber = value;
					NotifyPropertyChanged("SerialNumber");
				}
			}
		}



		/// <summary>
		/// Modelo do TEX-NET.
		/// </summary>
		[DisplayName("Modelo")]
		public string Model
		{
			get
			{
				return _Model;
			}
			set
			{
				if (value != _Model)
				{
					_Model = value;
					NotifyPropertyChanged("Model");
				}
			}
		}



		/// <summary>
		/// Versão do TEX-NET
		/// </summary>
		[DisplayName("Versão")]
		public string Version
		{
			get
			{
				return _Version;
			}
			set
			{
				if (value != _Version)
				{
					_Version = value;
					NotifyPropertyChanged("Version");
				}
			}
		}

		/// <summary>
		/// Setpoint
		/// </summary>
		[DisplayName("Setpoint")]
		public Single Setpoint
		{
			get
			{
				return _Setpoint;
			}
			set
			{
				// Single values are compared exactly; a value that differs only in the last bit
				// still notifies.
				if (value != _Setpoint)
				{
					_Setpoint = value;
					NotifyPropertyChanged("Setpoint");
				}
			}
		}

		/// <summary>
		/// Calibração do sensor de pressão local
		/// </summary>
		public cREPiTEXNetSensorProperties LocalSensorProperties
		{
			get
			{
				return _LocalSensorProperties;
			}
			set
			{
				// As with the sensor's thermal object, the setter copies into the existing
				// instance through cDataCopy.CopyAllTo and does not swap the reference, and it
				// raises no PropertyChanged of its own.
				cDataCopy.CopyAllTo(value, _LocalSensorProperties);
			}
		}



		/// <summary>
		/// Calibração do sensor de pressão remoto
		/// </summary>			
		public cREPiTEXNetSensorProperties RemoteSensorProperties
		{
			get
			{
				return _RemoteSensorProperties;
			}
			set
			{
				// Same copy-into-existing-instance rule as LocalSensorProperties.
				cDataCopy.CopyAllTo(value, _RemoteSensorProperties);
			}
		}

		/// <summary>
		/// Configurações de feed e bleed
		/// </summary>
		public cREPiTEXNetFeedBleed FeedBleedConfig
		{
			get
			{
				return _FeedBleedConfig;
			}
			set
			{
				// Same copy-into-existing-instance rule; the cREPiTEXNetFeedBleed created in the
				// constructor stays the object returned here.
				cDataCopy.CopyAllTo(value, _FeedBleedConfig);
			}
		}

		/// <summary>
		/// Protocolo de comunicação ModBus/Bacnet
		/// </summary>
		[DisplayName("Protocolo de comunicação")]
		public Int32 Protocol
		{
			get
			{
				return _Protocol;
			}
			set
			{
				// Stored as a raw Int32 with no range check; any integer is accepted.
				if (value != _Protocol)
				{
					_Protocol = value;
					NotifyPropertyChanged("Protocol");
				}
			}
		}


		/// <summary>
		/// Configuração dos sensores local/remoto
		/// </summary>
		[DisplayName("Sensores")]
		public Int32 SensorsConfiguration
		{
			get
			{
				return _SensorsConfiguration;
			}
			set
			{
				if (value != _SensorsConfiguration)
				{
					_SensorsConfiguration = value;
					NotifyPropertyChanged("SensorsConfiguration");
				}
			}
		}

		/// <summary>
		/// Offset de temperatura
		/// </summary>
		[DisplayName("Offeset de temperatura")]
		public Single TemperatureOffset
		{
			get
			{
				return _TemperatureOffset;
			}
			set
			{
				if (value != _TemperatureOffset)
				{
					_TemperatureOffset = value;
					NotifyPropertyChanged("TemperatureOffset");
				}
			}
		}

		/// <summary>
		/// Baudrate da comunicação ModBus/Bacnet
		/// </summary>
		[DisplayName("Baudrate")]
		public Int32 Baudrate
		{
			get
			{
				return _Baudrate;
			}
			set
			{
				if (value != _Baudrate)
				{
					_Baudrate = value;
					NotifyPropertyChanged("Baudrate");
				}
			}
		}

		/// <summary>
		/// The five check flags are independent: nothing in this class derives Approved from the
		/// four adjust and calibration flags or resets any of them.
		/// </summary>
		[DisplayName("Ajuste positivo")]
		public bool PositiveAdjustOK
		{
			get
			{
				return _PositiveAdjustOK;
			}
			set
			{
				if (value != _PositiveAdjustOK)
				{
					_PositiveAdjustOK = value;
					NotifyPropertyChanged("PositiveAdjustOK");
				}
			}
		}

		[DisplayName("Ajuste negativo")]
		public bool NegativeAdjustOK
		{
			get
			{
				return _NegativeAdjustOK;
			}
			set
			{
				if (value != _NegativeAdjustOK)
				{
					_NegativeAdjustOK = value;
					NotifyPropertyChanged("NegativeAdjustOK");
				}
			}
		}

		[DisplayName("Calibração positiva")]
		public bool PositiveCalibrationOK
		{
			get
			{
				return _PositiveCalibrationOK;
			}
			set
			{
				if (value != _PositiveCalibrationOK)
				{
					_PositiveCalibrationOK = value;
					NotifyPropertyChanged("PositiveCalibrationOK");
				}
			}
		}

		[DisplayName("Calibração negativa")]
		public bool NegativeCalibrationOK
		{
			get
			{
				return _NegativeCalibrationOK;
			}
			set
			{
				if (value != _NegativeCalibrationOK)
				{
					_NegativeCalibrationOK = value;
					NotifyPropertyChanged("NegativeCalibrationOK");
				}
			}
		}

		[DisplayName("Aprovado")]
		public bool Approved
		{
			get
			{
				return _Approved;
			}
			set
			{
				if (value != _Approved)
				{
					_Approved = value;
					NotifyPropertyChanged("Approved");
				}
			}
		}

		#endregion



		/// <summary>
		/// Keeps subscribers (such as forms) out of the serialized object graph; after
		/// deserialization the event has no handlers and they must subscribe again.
		/// </summary>
		[field: NonSerialized]
		public event PropertyChangedEventHandler PropertyChanged;

		/// <summary>
		/// A null property name tells binding consumers that every property may have changed. This
		/// call runs the handlers directly on the calling thread, without the per-handler
		/// marshalling NotifyPropertyChanged does.
		/// </summary>
		public void refresh()
		{
			if (PropertyChanged != null)
				PropertyChanged(this, new PropertyChangedEventArgs(null));
		}

		/// <summary>
		/// Setters pass the name explicitly, so the CallerMemberName default is not relied on here.
		/// </summary>
		protected void NotifyPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] String propertyName = "")
		{
			// A local copy guards against PropertyChanged becoming null between the check and the
			// loop if the last handler unsubscribes on another thread.
			PropertyChangedEventHandler handler = PropertyChanged;

			if (handler != null)
			{
				// Each handler is dispatched on its own, so handlers owned by different threads
				// can each be marshalled to the right one.
				foreach (Delegate d in handler.GetInvocationList())
				{
					ISynchronizeInvoke syncer;

					// When Owner is set, it decides the marshalling for every handler. If Owner is
					// not an ISynchronizeInvoke, syncer ends up null and handlers run directly,
					// even when their own target is a control.
					if (Owner == null)
						syncer = d.Target as ISynchronizeInvoke;
					else syncer = Owner as ISynchronizeInvoke;

					if (syncer != null && syncer.InvokeRequired)
					{
						// BeginInvoke is asynchronous, so the setter returns before this handler
						// runs, and by then the property may already hold a newer value.
						syncer.BeginInvoke(d, new Object[] { this, new PropertyChangedEventArgs(propertyName) });
					}
					else
					{
						// DynamicInvoke runs the handler synchronously on the current thread; an
						// exception it throws arrives wrapped in TargetInvocationException.
						d.DynamicInvoke(new object[] { this, new PropertyChangedEventArgs(propertyName) });
					}
				}
			}
		}


		#region Inicialização
		/// <summary>
		/// The nested objects must exist before any setter runs, because their setters copy into
		/// them rather than assign. The check flags are cleared explicitly.
		/// </summary>
		public cREPiTEXNetProperties()
		{
			_NegativeAdjustOK = false;
			_PositiveAdjustOK = false;
			_NegativeCalibrationOK = false;
			_PositiveCalibrationOK = false;
			_Approved = false;

			_RemoteSensorProperties = new cREPiTEXNetSensorProperties();
			_LocalSensorProperties = new cREPiTEXNetSensorProperties();
			_FeedBleedConfig = new cREPiTEXNetFeedBleed();

			Owner = null;
		}

		/// <summary>
		/// Construtor passando o dono deste objeto
		/// </summary>
		/// <param name="Owner"></param>
		public cREPiTEXNetProperties(object Owner)
			: this()
		{
			// The owner given here is used by NotifyPropertyChanged to marshal every handler.
			this.Owner = Owner;
		}

		/// <summary>
		/// Construtor de cópia
		/// </summary>
		/// <param name="Source"></param>
		public cREPiTEXNetProperties(cREPiTEXNetProperties Source)
			: this()
		{
			// Owner is a field, and TypeDescriptor.GetProperties lists properties only, so Owner
			// is not copied and is set to null here.
			Owner = null;
			PropertyDescriptorCollection props = TypeDescriptor.GetProperties(typeof(cREPiTEXNetProperties));
			for (int i = 0; i < props.Count; i++)
			{
				// this() has already created the nested objects, so setting LocalSensorProperties,
				// RemoteSensorProperties and FeedBleedConfig goes through their CopyAllTo setters
				// into this object's own instances instead of sharing Source's. No handler can be
				// attached yet, so the notifications raised while copying reach nobody.
				props[i].SetValue(this, props[i].GetValue(Source));
			}
		}
		#endregion
	}

	/// <summary>
	/// Regulator and valve tuning for the feed and bleed valves. The Category, DisplayName and
	/// Description attributes group and label each property in a PropertyGrid. getBytes and
	/// FromBytes depend on the fields keeping one fixed order and width.
	/// </summary>
	[Serializable]
	public class cREPiTEXNetFeedBleed : INotifyPropertyChanged
	{
		/// <summary>
		/// Dono deste objeto
		/// </summary>
		[NonSerialized]
		[SkipProperty]
		public object Owner;

		#region Configuração da válvula
		// Configuração da valvula
		private UInt16 _maxPulseWidth;
		[Category("Controle de válvula"),
		 DisplayName("Largura máxima de pulso [us]"),
		 Description("Largura máxima de pulso em us que a válvula poderá ser acionada")]
		public UInt16 maxPulseWidth
		{
			get { return _maxPulseWidth; }
			set
			{
				if (value != _maxPulseWidth)
				{
					_maxPulseWidth = value;
					NotifyPropertyChanged("maxPulseWidth");
				}
			}
		}

		private UInt16 _minPulseWidth;
		[Category("Controle de válvula"),
		 DisplayName("Largura mínima de pulso [us]"),
		 Description("Largura mínima de pulso em us que a válvula poderá ser acionada")]
		public UInt16 minPulseWidth
		{
			get { return _minPulseWidth; }
			set
			{
				if (value != _minPulseWidth)
				{
					_minPulseWidth = value;
					NotifyPropertyChanged("minPulseWidth");
				}
			}
		}
		#endregion

		#region Especificações do regulador
		// Regulador
		private Single _tolerance;
		[Category("Regulador"),
		 DisplayName("Tolerância [Pa]"),
		 Description("Tolerância de regulagem. Caso a pressão esteja dentro do SETPOINT +/- Tolerância o" +
					 "regulador não irá atuar")]
		public Single tolerance
		{
			get { return _tolerance; }
			set
			{
				if (value != _tolerance)
				{
					_tolerance = value;
					NotifyPropertyChanged("tolerance");
				}
			}
		}

		private Single _toleranceOvershoot;
		[Category("Regulador"),
		 DisplayName("Tolerância overshoot [Pa]"),
		 Description("Tolerância de para considerar o overshoot. A cada detecção de overshoot " +
					 "delay serão aplicados" +
					 "para criar um amortecimento nas oscilações. Oscilações abaixo do limite de " +
					 "overshoot não afetam" +
					 "os tempos de regualgem")]
		public Single toleranceOvershoot
		{
			get { return _toleranceOvershoot; }
			set
			{
				if (value != _toleranceOvershoot)
				{
					_toleranceOvershoot = value;
					NotifyPropertyChanged("toleranceOvershoot");
				}
			}
		}
		#endregion

		#region Especificações de velocidade
		// Velocidades
		Single _riseTime;
		[Category("Velocidades"),
		 DisplayName("Tempo de resposta [ms]"),
		 Description("Tempo de resposta do regulador é o tempo estimado que leva " +
					 "desde o início da regulagem até o setpoint.")]
		public Single riseTime
		{
			get { return _riseTime; }
			set
			{
				if (value != _riseTime)
				{
					_riseTime = value;
					NotifyPropertyChanged("riseTime");
				}
			}
		}


		Single _maxAllowedSpeed;
		[Category("Velocidades"),
		 DisplayName("Velocidade máxima [Pa/poll]"),
		 Description("Velocidade máxima de operação em Pa/poll significa qual é a variação máxima de pressão em Pa desejada" +
					 "pelo periodo de 1 poll.\n Observação: 1 poll = 5ms.")]
		public Single maxAllowedSpeed
		{
			get { return _maxAllowedSpeed; }
			set
			{
				if (value != _maxAllowedSpeed)
				{
					_maxAllowedSpeed = value;
					NotifyPropertyChanged("maxAllowedSpeed");
				}
			}
		}


		Single _minAllowedSpeed;
		[Category("Velocidades"),
		 DisplayName("Velocidade mínima [Pa/poll]"),
		 Description("Velocidade mínima de operação em Pa/poll significa qual é a variação mínima de pressão em Pa desejada" +
					 "pelo periodo de 1 poll.\n Observação: 1 poll = 5ms.")]
		public Single minAllowedSpeed
		{
			get { return _minAllowedSpeed; }
			set
			{
				if (value != _minAllowedSpeed)
				{
					_minAllowedSpeed = value;
					NotifyPropertyChanged("minAllowedSpeed");
				}
			}
		}
		#endregion

		#region Especificações de entrada analógica
		// Entrada analógica
		Single _deadRange;
		[Category("Entrada analógica"),
		 DisplayName("Fator de ajuste"),
		 Description("Fator de ajuste da entrada analógica. Entrada em 5V o regulador deve ajustar " +
					 "a pressão igual ao Range Positivo ")]
		public Single deadRange
		{
			get { return _deadRange; }
			set
			{
				if (value != _deadRange)
				{
					_deadRange = value;
					NotifyPropertyChanged("deadRange");
				}
			}
		}
		#endregion

		#region Especificações de desaceleração
		// Desaceleração
		Single _deaccDeltaHigh;
		[Category("Desaceleração"),
		 DisplayName("Delta para desac. máxima [Pa/poll]"),
		 Description("Diferença entre a velocidade atual e a desejada para aplicar o maior decremento do" +
					 "tempo de válvula e gerar a maior desaceleração.")]
		public Single deaccDeltaHigh
		{
			get { return _deaccDeltaHigh; }
			set
			{
				if (value != _deaccDeltaHigh)
				{
					_deaccDeltaHigh = value;
					NotifyPropertyChanged("deaccDeltaHigh");
				}
			}
		}


		Single _deaccDeltaMed;
		[Category("Desaceleração"),
		 DisplayName("Delta para desac. média [Pa/poll]"),
		 Description("Diferença entre a velocidade atual e a desejada para aplicar o decremento médio do" +
					 "tempo de válvula e gerar uma desaceleração média.")]
		public Single deaccDeltaMed
		{
			get { return _deaccDeltaMed; }
			set
			{
				if (value != _deaccDeltaMed)
				{
					_deaccDeltaMed = value;
					NotifyPropertyChanged("deaccDeltaMed");
				}
			}
		}


		Int16 _deaccHighDec;
		[Category("Desaceleração"),
		 DisplayName("Decremento máximo para desac. [us]"),
		 Description("Maior decrento do tempo de válvula durante a desaceleração")]
		public Int16 deaccHighDec
		{
			get { return _deaccHighDec; }
			set
			{
				if (value != _deaccHighDec)
				{
					_deaccHighDec = value;
					NotifyPropertyChanged("deaccHighDec");
				}
			}
		}


		Int16 _deaccMedDec;
		[Category("Desaceleração"),
		 DisplayName("Decremento médio para desac. [us]"),
		 Description("Decrento médio do tempo de válvula durante a desaceleração")]
		public Int16 deaccMedDec
		{
			get { return _deaccMedDec; }
			set
			{
				if (value != _deaccMedDec)
				{
					_deaccMedDec = value;
					NotifyPropertyChanged("deaccMedDec");
				}
			}
		}


		Int16 _deaccLowDec;
		[Category("Desaceleração"),
		 DisplayName("Decremento mínimo para desac. [us]"),
		 Description("Decrento mínimo do tempo de válvula durante a desaceleração")]
		public Int16 deaccLowDec
		{
			get { return _deaccLowDec; }
			set
			{
				if (value != _deaccLowDec)
				{
					_deaccLowDec = value;
					NotifyPropertyChanged("deaccLowDec");
				}
			}
		}
		#endregion

		#region Especificações de aceleração
		// Aceleração
		Single _accDeltaHigh;
		[Category("Aceleração"),
		 DisplayName("Delta para acel. máxima [Pa/poll]"),
		 Description("Diferença entre a velocidade atual e a desejada para aplicar o maior incremento do" +
					 "tempo de válvula e gerar a maior aceleração.")]
		public Single accDeltaHigh
		{
			get { return _accDeltaHigh; }
			set
			{
				if (value != _accDeltaHigh)
				{
					_accDeltaHigh = value;
					NotifyPropertyChanged("accDeltaHigh");
				}
			}
		}


		Single _accDeltaMed;
		[Category("Aceleração"),
		 DisplayName("Delta para acel. média [Pa/poll]"),
		 Description("Diferença entre a velocidade atual e a desejada para aplicar o incremento médio do" +
					 "tempo de válvula e gerar uma aceleração média.")]
		public Single accDeltaMed
		{
			get { return _accDeltaMed; }
			set
			{
				if (value != _accDeltaMed)
				{
					_accDeltaMed = value;
					NotifyPropertyChanged("accDeltaMed");
				}
			}
		}


		Int16 _accHighInc;
		[Category("Aceleração"),
		 DisplayName("Incremento máximo para acel. [us]"),
		 Description("Maior incrento do tempo de válvula durante a aceleração")]
		public Int16 accHighInc
		{
			get { return _accHighInc; }
			set
			{
				if (value != _accHighInc)
				{
					_accHighInc = value;
					NotifyPropertyChanged("accHighInc");
				}
			}
		}


		Int16 _accMedInc;
		[Category("Aceleração"),
		 DisplayName("Incremento médio para acel. [us]"),
		 Description("Incrento médio do tempo de válvula durante a aceleração")]
		public Int16 accMedInc
		{
			get { return _accMedInc; }
			set
			{
				if (value != _accMedInc)
				{
					_accMedInc = value;
					NotifyPropertyChanged("accMedInc");
				}
			}
		}


		Int16 _accLowInc;
		[Category("Aceleração"),
		 DisplayName("Incremento mínimo para acel. [us]"),
		 Description("Menor incrento do tempo de válvula durante a aceleração")]
		public Int16 accLowInc
		{
			get { return _accLowInc; }
			set
			{
				if (value != _accLowInc)
				{
					_accLowInc = value;
					NotifyPropertyChanged("accLowInc");
				}
			}
		}


		Single _speedToConsiderAcc;
		[Category("Aceleração"),
		 DisplayName("Variação considerável na velocidade  [Pa/poll]"),
		 Description("Variação mínima da velocidade após um pulso de válvula para que seja " +
					 "considerada a" +
					 "condição de acelerãção. Essa variação informa se o regulador está ou não respondendo aos" +
					 "pulsos de aceleração")]
		public Single speedToConsiderAcc
		{
			get { return _speedToConsiderAcc; }
			set
			{
				if (value != _speedToConsiderAcc)
				{
					_speedToConsiderAcc = value;
					NotifyPropertyChanged("speedToConsiderAcc");
				}
			}
		}
		#endregion

		#region Configuração da válvula de bleed
		// Configuração da valvula de bleed
		private UInt16 _maxPulseWidthBleed;
		[Category("Controle de válvula"),
		 DisplayName("Largura máxima de pulso bleed [us]"),
		 Description("Largura máxima de pulso em us que a válvula de bleed poderá ser acionada")]
		public UInt16 maxPulseWidthBleed
		{
			get { return _maxPulseWidthBleed; }
			set
			{
				if (value != _maxPulseWidthBleed)
				{
					_maxPulseWidthBleed = value;
					NotifyPropertyChanged("maxPulseWidthBleed");
				}
			}
		}
		private UInt16 _minPulseWidthBleed;
		[Category("Controle de válvula"),
		 DisplayName("Largura mínima de pulso bleed [us]"),
		 Description("Largura mínima de pulso em us que a válvula de bleed poderá ser acionada")]
		public UInt16 minPulseWidthBleed
		{
			get { return _minPulseWidthBleed; }
			set
			{
				if (value != _minPulseWidthBleed)
				{
					_minPulseWidthBleed = value;
					NotifyPropertyChanged("minPulseWidthBleed");
				}
			}
		}
		#endregion

		/// <summary>
		/// Excluded from serialization for the same reason as in cREPiTEXNetProperties; handlers
		/// must resubscribe after deserialization.
		/// </summary>
		[field: NonSerialized]
		public event PropertyChangedEventHandler PropertyChanged;

		/// <summary>
		/// Signals a change to all properties, without marshalling; useful after FromBytes, which
		/// writes fields directly.
		/// </summary>
		public void refresh()
		{
			if (PropertyChanged != null)
				PropertyChanged(this, new PropertyChangedEventArgs(null));
		}

		/// <summary>
		/// Same per-handler dispatch as in cREPiTEXNetProperties: Owner, when set, decides the
		/// marshalling for every handler; otherwise each handler's target does.
		/// </summary>
		protected void NotifyPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] String propertyName = "")
		{
			PropertyChangedEventHandler handler = PropertyChanged;

			if (handler != null)
			{
				foreach (Delegate d in handler.GetInvocationList())
				{
					ISynchronizeInvoke syncer;

					if (Owner == null)
						syncer = d.Target as ISynchronizeInvoke;
					else syncer = Owner as ISynchronizeInvoke;

					if (syncer != null && syncer.InvokeRequired)
					{
						syncer.BeginInvoke(d, new Object[] { this, new PropertyChangedEventArgs(propertyName) });
					}
					else
					{
						d.DynamicInvoke(new object[] { this, new PropertyChangedEventArgs(propertyName) });
					}
				}
			}
		}

		
		public cREPiTEXNetFeedBleed()
		{
			// Valores default 
			_maxPulseWidth = 10000;
			// Defaults are in the units named by the display names: pulse widths in µs, tolerances
			// in Pa, riseTime in ms, speeds and deltas in Pa/poll. For example, tolerance 400 with
			// a setpoint of 1000 Pa gives a band of 600 to 1400 Pa.
			_minPulseWidth = 1300;
			_tolerance = 400.0F;
			_toleranceOvershoot = 1200.0F;
			_riseTime = 1000.0F;
			_maxAllowedSpeed = 3000.0F;
			_minAllowedSpeed = 100;
			_deadRange = 1.0F;
			_deaccDeltaHigh = 500.0F;
			_deaccDeltaMed = 100.0F;
			// Deceleration steps are negative and acceleration steps positive, so the same
			// add-to-valve-time operation shortens the pulse in one case and lengthens it in the
			// other.
			_deaccHighDec = -30;
			_deaccMedDec = -20;
			_deaccLowDec = -10;
			_accDeltaHigh = 2000.0F;
			_accDeltaMed = 1000.0F;
			_accHighInc = 100;
			_accMedInc = 20;
			_accLowInc = 10;
			_speedToConsiderAcc = 100;

			// The bleed valve starts with the same 10000/1300 µs limits as the feed valve.
			_maxPulseWidthBleed = 10000;
			_minPulseWidthBleed = 1300;

			Owner = null;
		}

		/// <summary>
		/// Packs the fields in declaration order using BitConverter's host byte order. The width
		/// follows each field's type: UInt16 and Int16 take 2 bytes, Single takes 4. Two UInt16 (4
		/// bytes), then eight Singles (32, total 36), three Int16 (6, total 42), two Singles (8,
		/// total 50), three Int16 (6, total 56) and one Single (4, total 60). The two bleed UInt16
		/// fields bring the result to 64 bytes.
		/// </summary>
		public byte[] getBytes()
		{
			List<byte> data = new List<byte>();
			// Changing the order or type of any field here shifts every later offset, and
			// FromBytes must change in step.
			data.AddRange(BitConverter.GetBytes(this._maxPulseWidth));
			data.AddRange(BitConverter.GetBytes(this._minPulseWidth));
			data.AddRange(BitConverter.GetBytes(this._tolerance));
			data.AddRange(BitConverter.GetBytes(this._toleranceOvershoot));
			data.AddRange(BitConverter.GetBytes(this._riseTime));
			data.AddRange(BitConverter.GetBytes(this._maxAllowedSpeed));
			data.AddRange(BitConverter.GetBytes(this._minAllowedSpeed));
			data.AddRange(BitConverter.GetBytes(this._deadRange));
			data.AddRange(BitConverter.GetBytes(this._deaccDeltaHigh));
			data.AddRange(BitConverter.GetBytes(this._deaccDeltaMed));
			data.AddRange(BitConverter.GetBytes(this._deaccHighDec));
			data.AddRange(BitConverter.GetBytes(this._deaccMedDec));
			data.AddRange(BitConverter.GetBytes(this._deaccLowDec));
			data.AddRange(BitConverter.GetBytes(this._accDeltaHigh));
			data.AddRange(BitConverter.GetBytes(this._accDeltaMed));
			data.AddRange(BitConverter.GetBytes(this._accHighInc));
			data.AddRange(BitConverter.GetBytes(this._accMedInc));
			data.AddRange(BitConverter.GetBytes(this._accLowInc));
			data.AddRange(BitConverter.GetBytes(this._speedToConsiderAcc));

			// The bleed widths come last, so a reader that stops after 60 bytes still decodes
			// every earlier field correctly.
			data.AddRange(BitConverter.GetBytes(this._maxPulseWidthBleed));
			data.AddRange(BitConverter.GetBytes(this._minPulseWidthBleed));
			return data.ToArray();
		}
		/// <summary>
		/// Reads fields in exactly the order and widths written by getBytes. Each ObmetiaBitConverter
		/// call returns the bytes it consumed, which advances n. Fields are written straight to the
		/// backing fields, so no change notification is raised; call refresh afterwards if bound
		/// views must update.
		/// </summary>
		public void FromBytes(byte[] buffer)
		{
			MemoryStream m = new MemoryStream();
			int n = 0;

			n += ObmetiaBitConverter.FromBytes(buffer, n, out this._maxPulseWidth);
			n += ObmetiaBitConverter.FromBytes(buffer, n, out this._minPulseWidth);
			n += ObmetiaBitConverter.FromBytes(buffer, n, out this._tolerance);
			n += ObmetiaBitConverter.FromBytes(buffer, n, out this._toleranceOvershoot);
			n += ObmetiaBitConverter.FromBytes(buffer, n, out this._riseTime);
			n += ObmetiaBitConverter.FromBytes(buffer, n, out this._maxAllowedSpeed);
			n += ObmetiaBitConverter.FromBytes(buffer, n, out this._minAllowedSpeed);
			n += ObmetiaBitConverter.FromBytes(buffer, n, out this._deadRange);
			n += ObmetiaBitConverter.FromBytes(buffer, n, out this._deaccDeltaHigh);
			n += ObmetiaBitConverter.FromBytes(buffer, n, out this._deaccDeltaMed);
			n += ObmetiaBitConverter.FromBytes(buffer, n, out this._deaccHighDec);
			n += ObmetiaBitConverter.FromBytes(buffer, n, out this._deaccMedDec);
			n += ObmetiaBitConverter.FromBytes(buffer, n, out this._deaccLowDec);
			n += ObmetiaBitConverter.FromBytes(buffer, n, out this._accDeltaHigh);
			n += ObmetiaBitConverter.FromBytes(buffer, n, out this._accDeltaMed);
			n += ObmetiaBitConverter.FromBytes(buffer, n, out this._accHighInc);
			n += ObmetiaBitConverter.FromBytes(buffer, n, out this._accMedInc);
			n += ObmetiaBitConverter.FromBytes(buffer, n, out this._accLowInc);
			n += ObmetiaBitConverter.FromBytes(buffer, n, out this._speedToConsiderAcc);
			// The first nineteen fields take 60 bytes; the bleed pair needs 4 more, matching
			// getBytes' 64. A 60-byte buffer skips this block, and the bleed widths keep their
			// current values (10000 and 1300 on a fresh object).
			if (buffer.Count() >= 64)
			{
				n += ObmetiaBitConverter.FromBytes(buffer, n, out this._maxPulseWidthBleed);
				n += ObmetiaBitConverter.FromBytes(buffer, n, out this._minPulseWidthBleed);
			}
		}
		/// <summary>
		/// Construtor passando o dono deste objeto
		/// </summary>
		/// <param name="Owner"></param>
		public cREPiTEXNetFeedBleed(object Owner)
			: this()
		{
			// Owner, once set, decides thread marshalling for every PropertyChanged handler.
			this.Owner = Owner;
		}

		/// <summary>
		/// Construtor de cópia
		/// </summary>
		/// <param name="Source"></param>
		public cREPiTEXNetFeedBleed(cREPiTEXNetFeedBleed Source)
		{
			// Unlike the other constructors, this one does not chain to this(), so the defaults
			// are never applied; every value comes from Source through the public setters.
			Owner = null;
			PropertyDescriptorCollection props = TypeDescriptor.GetProperties(typeof(cREPiTEXNetFeedBleed));
			for (int i = 0; i < props.Count; i++)
			{
				// Only public properties are visited, so the private backing fields are filled
				// through their setters. The notifications raised here reach nobody, since no
				// handler can be attached yet.
				props[i].SetValue(this, props[i].GetValue(Source));
			}
		}

		public void copyFrom(cREPiTEXNetFeedBleed Source)
		{
			// Owner is cleared before copying, so the notifications raised by this copy are
			// marshalled by each handler's own target and not by the former owner.
			Owner = null;
			PropertyDescriptorCollection props = TypeDescriptor.GetProperties(typeof(cREPiTEXNetFeedBleed));
			for (int i = 0; i < props.Count; i++)
			{
				// The object is updated in place, so existing subscribers stay attached; each
				// setter notifies only for values that differ from Source.
				props[i].SetValue(this, props[i].GetValue(Source));
			}
		}
	}
}
