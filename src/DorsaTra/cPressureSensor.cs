using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace DorsaTra
{
    /// <summary>
    /// Classe para controle do sensor
    /// </summary>
    public class cPressureSensor : INotifyPropertyChanged
    {
        #region Variaveis

        /// <summary>
        /// Coleta estatisticas do sinao e retorna o valor filtrado e o estado de estabilidade
        /// </summary>
        private cSignalStatistics _SignalStatistics;

        /// <summary>
        /// Coleta estatisticas do sinal raw e retorn os valores filtrados e o estado de establidade, 
        /// usado pra saber o estado do sensor de pressao, quando o parametro de estado estiver off, a 
        /// estatisca apenas será alimentada ao usar o remoto.
        /// </summary>
        private cSignalStatistics _RawStatistics;

        /// <summary>
        /// Leitura da pressão do sensor
        /// </summary>
        private float _Pressure;
        /// <summary>
        /// Leitura da pressão do sensor sem filtro
        /// </summary>
        private float _UnfilteredPressure;
        /// <summary>
        /// Estado de estabilidade do sinal, ON ou OFF
        /// </summary>
        private bool _Stable;

        /// <summary>
        /// Sinal raw para controle interno do sensor, nunca deve ser usado externamente para qualquer finalidade
        /// </summary>
        private float _Raw;
        /// <summary>
        /// Sinal raw para controle interno do sensor, nunca deve ser usado externamente para qualquer finalidade
        /// </summary>
        private float _UnfilteredRaw;
        /// <summary>
        /// Indica o estado de sinal raw, ON ou OFF
        /// </summary>
        private bool _RawStable;

        /// <summary>
        /// Escala do sensor em Pascal.
        /// </summary>
        private float _Range;
        
        /// <summary>
        /// Unidade de medida do sensor
        /// </summary>
        private ePressureUnits _Unit;
        #endregion

        /// <summary>
        /// Inicializaliza as variáveis
        /// </summary>
        public cPressureSensor()
        {
            // Starts unstable with zero readings, so nothing reads as stable until the statistics
            // have seen enough samples.
            _Stable = false;
            _Pressure = 0;
            _Raw = 0;
            
            // Both statistics objects are created before any Process call; ProcessPressure and
            // ProcessRaw dereference them without a null check.
            SignalStatistics = new cSignalStatistics();
            RawStatistics = new cSignalStatistics();

            // Alpha, Order and Window set the filter; the three thresholds below set when the
            // signal counts as stable. Pressure and raw share the filter settings but not the
            // thresholds.
            SignalStatistics.Alpha = 0.5;
            SignalStatistics.Order = 3;
            SignalStatistics.Window = 10;
            // Pressure thresholds are tight (delta 10, rate 0.01); the raw thresholds below are
            // far looser (delta 1000, rate 100), as raw counts span a wider scale than the
            // filtered pressure.
            SignalStatistics.DeltaToConsiderStable = 10;            
            SignalStatistics.RateToConsiderStable = 0.01;
            // Both signals must hold their stable condition for 200 ms before reporting stable.
            SignalStatistics.TimeToConsiderStable = 200; //tempo minimo para manter estado de estavel em milissegundos

            RawStatistics.Alpha = 0.5;
            RawStatistics.Order = 3;
            RawStatistics.Window = 10;
            RawStatistics.DeltaToConsiderStable = 1000;
            RawStatistics.RateToConsiderStable = 100;
            RawStatistics.TimeToConsiderStable = 200;
        }

        /// <summary>
        /// Parametros para controle e verificação de estabilidade
        /// </summary>
        [Category("Estatísticas"), TypeConverter(typeof(ExpandableObjectConverter))]
        public cSignalStatistics SignalStatistics
        {
            get
            {
                return _SignalStatistics;
            }
            set
            {
                // Reference comparison: assigning the same instance raises no event, while a new
                // instance with equal settings does.
                if (value != _SignalStatistics)
                {
                    _SignalStatistics = value;
                    NotifyPropertyChanged("SignalStatistics");
                }
            }
        }

        /// <summary>
        /// Parametros para controle e verificação de estabilidade do sinal raw do sensor
        /// </summary>
        [Category("Estatísticas"), TypeConverter(typeof(ExpandableObjectConverter))]
        public cSignalStatistics RawStatistics
        {
            get
            {
                return _RawStatistics;
            }
            set
            {
                if (value != _RawStatistics)
                {
                    _RawStatistics = value;
                    NotifyPropertyChanged("RawStatistics");
                }
            }
        }

        /// <summary>
        /// Leitura da pressão do sensor
        /// </summary>
        public float Pressure
        {
            get
            {
                return _Pressure;
            }
            // Readings change only through ProcessPressure or ProcessPressureTest, or in a derived
            // class.
            protected set
            {
                // Float compare: an identical reading raises no event, so listeners see only
                // changes.
                if (value != _Pressure)
                {
                    _Pressure = value;
                    NotifyPropertyChanged("Pressure");
                }
            }
        }
        /// <summary>
        /// Leitura da pressão sem filtro
        /// </summary>
        public float UnfilteredPressure
        {
            get
            {
                return _UnfilteredPressure;
            }
            protected set
            {
                if (value != _UnfilteredPressure)
                {
                    _UnfilteredPressure = value;
                    NotifyPropertyChanged("UnfilteredPressure");
                }
            }
        }
        /// <summary>
        /// Distance of the latest unfiltered reading from the filtered pressure.
        /// </summary>
        public float PressureNoise
        {
            get
            {
                return Math.Abs(_UnfilteredPressure - _Pressure);
            }
        }
        /// <summary>
        /// Situão de estabilidade da medicao do sensor de pressão
        /// </summary>
        public bool Stable
        {
            get
            {
                return _Stable;
            }
            protected set
            {
                if (value != _Stable)
                {
                    _Stable = value;
                    NotifyPropertyChanged("Stable");
                }
            }
        }

        /// <summary>
        /// Sinal raw do sensor, nunca deve ser usado para qualquer finalidade exceto controle interno
        /// </summary>
        public float Raw
        {
            get
            {
                return _Raw;
            }
            protected set
            {
                if (value != _Raw)
                {
                    _Raw = value;
                    NotifyPropertyChanged("Raw");
                }
            }
        }
        /// <summary>
        /// Sinal raw sem filtro do sensor, nunca deve ser usado para qualquer finalidade exceto controle interno
        /// </summary>
        public float UnfilteredRaw
        {
            get
            {
                return _UnfilteredRaw;
            }
            protected set
            {
                if (value != _UnfilteredRaw)
                {
                    _UnfilteredRaw = value;
                    NotifyPropertyChanged("UnfilteredRaw");
                }
            }
        }
        /// <summary>
        /// Indica se o sinal raw esta estavel ou não
        /// </summary>
        public bool RawStable
        {
            get
            {
                return _RawStable;
            }
            protected set
            {
                if (value != _RawStable)
                {
                    _RawStable = value;
                    NotifyPropertyChanged("RawStable");
                }
            }
        }

        /// <summary>
        /// Holds the sensor scale in pascal; it is set only through SetRange or a derived class.
        /// </summary>
        public float Range
        {
            get
            {
                return _Range;
            }
            protected set
            {
                if (value != _Range)
                {
                    _Range = value;
                    NotifyPropertyChanged("Range");
                }
            }
        }
        /// <summary>
        /// Retorna a unidade de medida selecionada pelo usuario
        /// </summary>
        public ePressureUnits Unit
        {
            get
            {
                return _Unit;
            }
            protected set
            {
                if (value!=_Unit)
                {
                    _Unit = value;
                    NotifyPropertyChanged("Unit");
                }
            }
        }

        /// <summary>
        /// Processa o valor da pressao para armazenar as estatisticas
        /// </summary>
        /// <param name="Value"> Valor de pressão raw</param>
        public void ProcessPressure(float Value)
        {            
            // The unfiltered value is stored before the sample is added, so it always shows the
            // latest input even while the filtered value lags.
            UnfilteredPressure = Value;
            // The sample must be added before Average and StableByMaxMinRate are read, or both
            // would reflect the previous sample.
            SignalStatistics.Add(Value);
            // Average is narrowed to float for the public reading.
            Pressure = (float)SignalStatistics.Average;
            Stable = SignalStatistics.StableByMaxMinRate;
        }

        /// <summary>
        /// Same sequence as ProcessPressure but feeds the sample through AddForTest instead of Add.
        /// </summary>
        public void ProcessPressureTest(float Value)
        {
            UnfilteredPressure = Value;
            SignalStatistics.AddForTest(Value);
            Pressure = (float)SignalStatistics.Average;
            Stable = SignalStatistics.StableByMaxMinRate;
        }
        /// <summary>
        /// Zera todas as estatisticas do sensor
        /// </summary>
        public void ResetStatistics()
        {
            // Clearing both statistics drops all history; Stable is forced false because the
            // filter has no samples to judge by. RawStable is left unchanged until the next
            // ProcessRaw.
            SignalStatistics.Reset();
            RawStatistics.Reset();
            Stable = false;
        }
        
        /// <summary>
        /// Define a unidade de medida do sensor
        /// </summary>
        /// <param name="value">Unidade de medida</param>
        public void SelectedUnit(ePressureUnits value)
        {
            Unit = value;
        }
        /// <summary>
        /// Define o range do sensor em Pascal.
        /// </summary>
        /// <param name="value">Valor em pascal</param>
        public void SetRange(float value)
        {
            Range = value;
        }
        /// <summary>
        /// Adiciona o sinal raw as estatisticas do sensor. Chama esse metodo apenas com o sinal raw do sensor.
        /// </summary>
        /// <param name="Value"> sinal raw do sensor</param>
        public void ProcessRaw(float Value)
        {
            // Same order as ProcessPressure: store the unfiltered value, add it, then read the
            // average and stability.
            UnfilteredRaw = Value;
            RawStatistics.Add(Value);
            Raw = (float)RawStatistics.Average;
            RawStable = RawStatistics.StableByMaxMinRate;
        }
        /// <summary>
        /// Evento que indica se uma propriedade foi alterada.
        /// </summary>
        [field:NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;

        public void refresh()
        {
            // A null property name tells bound listeners that every property may have changed.
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(null));
        }


        /// <summary>
        /// Raises the event on the calling thread; no marshalling is done here, unlike the
        /// configuration and regulator classes.
        /// </summary>
        private void NotifyPropertyChanged([CallerMemberName] String propertyName = "")
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
