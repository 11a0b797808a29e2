/*
 * Holds fixed lookup tables for communication type, control, regulator, language and optional
 * features. Each table has an enum, an Info class pairing that enum value with a string Id and a
 * description, and a static list of those Info objects. Each table class derives from the generic
 * cModelBase. Its constructor keeps a reference to one static list so callers can find entries by
 * position or by Id. Static field initializers build the lists and their wrapper instances top to
 * bottom, so each list must be declared before the wrapper that reads it. Loose integer codes and
 * protocol display names sit alongside.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using System.IO.Ports;
using Microsoft.Win32;


namespace DorsaTra
{
    public static class cREPiTEXNetModeling
    {


        /// <summary>
        /// Base for every table entry. Id is the key that cModelBase searches by, and both
        /// properties are settable, so changing an Id after the entry is listed makes later lookups
        /// by the old Id miss it.
        /// </summary>
        public class cREPiTEXNetModelBaseInfo
        {
            protected string _Id;
            protected string _Descricao;

            public cREPiTEXNetModelBaseInfo(string Id, string Descricao)
            {
                _Id = Id;
                _Descricao = Descricao;
            }

            public string Id
            {
                get { return _Id; }
                set { _Id = value; }
            }

            public string Descricao
            {
                get { return _Descricao; }
                set { _Descricao = value; }
            }
        }

        /// <typeparam name="TipoInfo"></typeparam>
        public class cModelBase<TipoInfo> where TipoInfo : cREPiTEXNetModelBaseInfo
        {
            /// <summary>
            /// This is the same list object passed to the constructor, not a copy, so entries added
            /// to or removed from the static collection show up in lookups here.
            /// </summary>
            private List<TipoInfo> ListaInformacoes;
            
            
            public cModelBase(List<TipoInfo> ListaInfo)
            {
                ListaInformacoes = ListaInfo;
            }

            /// <summary>
            /// Only the upper bound is checked. An index at or past Count yields default(TipoInfo),
            /// which is null because TipoInfo is a class, while a negative index reaches the list
            /// indexer and throws ArgumentOutOfRangeException.
            /// </summary>
            public TipoInfo Info(int i)
            {
                if (i < ListaInformacoes.Count())
                {
                    return ListaInformacoes[i];
                }
                return default(TipoInfo);
            }

            /// <summary>
            /// Linear scan using string ==, an ordinal, case-sensitive comparison. The first entry
            /// whose Id matches wins, and no match returns null.
            /// </summary>
            public TipoInfo Info(String Id)
            {
                for(int i=0; i<ListaInformacoes.Count();i++)
                {
                    if(ListaInformacoes[i].Id == Id)
                    {
                        return ListaInformacoes[i];
                    }
                }
                return default(TipoInfo);
            }


            /// <summary>
            /// Same scan as Info(String) but returns the position, or -1 when absent. With the
            /// language list, Index("3") gives 2 because its Ids skip "2".
            /// </summary>
            public int Index(String Id)
            {
                for (int i = 0; i < ListaInformacoes.Count(); i++)
                {
                    if (ListaInformacoes[i].Id == Id)
                    {
                        return i;
                    }
                }
                return -1;
            }

            /// <summary>
            /// Gathers each entry's Descricao in list order, so position x in the array matches
            /// Info(x).
            /// </summary>
            private String[] Descricoes()
            {
                List<string> falsas = new List<string>();

                for (int x = 0; x < ListaInformacoes.Count(); x++)
                {
                    falsas.Add(ListaInformacoes[x].Descricao);
                }

                return falsas.ToArray();
            }
        }

        public enum eTipoComunicacao
        {
            eAnalogico = 0,
            eDigitalCLI = 1,
            eTexNET = 2
        }

        public class cTipoComunicacaoInfo : cREPiTEXNetModelBaseInfo
        {
            private eTipoComunicacao _Tipo;

            public cTipoComunicacaoInfo(eTipoComunicacao Tipo, string Id, string Descricao)
                : base(Id, Descricao)
            {
                _Tipo = Tipo;
            }

            /// <summary>
            /// Declared without an access modifier, so it is private; outside code sees only Id and
            /// Descricao, not the enum value.
            /// </summary>
            eTipoComunicacao Tipo
            {
                get { return _Tipo; }
                set { _Tipo = value; }
            }
        }

        /// <summary>
        /// Passes the static TipoComunicacaoColection to the base. This constructor runs during the
        /// outer class's static initialization, when that list is already set only because its
        /// declaration comes earlier.
        /// </summary>
        public class cTipoComunicacao : cModelBase<cTipoComunicacaoInfo>
        {
            public cTipoComunicacao()
                : base(TipoComunicacaoColection)
            { }
        }

        /// <summary>
        /// eControle and eRegulador have identical member names and values but are distinct types,
        /// so a value of one needs a cast to be used as the other.
        /// </summary>
        public enum eControle
        {
            eSEM_IHM = 0,
            eCOM_IHM = 1
                , eCARENAGEM_SIMPLES = 2
        }

        public class cControleInfo : cREPiTEXNetModelBaseInfo
        {
            private eControle _Tipo;

            public cControleInfo(eControle Tipo, string Id, string Descricao)
                : base(Id, Descricao)
            {
                _Tipo = Tipo;
            }

            eControle Tipo
            {
                get { return _Tipo; }
                set { _Tipo = value; }
            }
        }

        public class cControle : cModelBase<cControleInfo>
        {
            public cControle()
                : base(ControleColection)
            { }
        }

        public enum eRegulador
        {
            eSEM_IHM = 0,
            eCOM_IHM = 1
                , eCARENAGEM_SIMPLES = 2
        }

        public class cReguladorInfo : cREPiTEXNetModelBaseInfo
        {
            private eRegulador _Tipo;

            public cReguladorInfo(eRegulador Tipo, string Id, string Descricao)
                : base(Id, Descricao)
            {
                _Tipo = Tipo;
            }

            eRegulador Tipo
            {
                get { return _Tipo; }
                set { _Tipo = value; }
            }
        }

        public class cRegulador : cModelBase<cReguladorInfo>
        {
            public cRegulador()
                : base(ReguladorColection)
            { }
        }

        public enum eIdioma
        {
            ePORTUGUES = 0,
            eESPANHOL = 1,
            eINGLES = 2,
            eFRANCES = 3,
            eALEMAO = 4
        }

        public class cIdiomaInfo : cREPiTEXNetModelBaseInfo
        {
            private eIdioma _Tipo;

            public cIdiomaInfo(eIdioma Tipo, string Id, string Descricao)
                : base(Id, Descricao)
            {
                _Tipo = Tipo;
            }

            eIdioma Tipo
            {
                get { return _Tipo; }
                set { _Tipo = value; }
            }
        }

        public class cIdioma : cModelBase<cIdiomaInfo>
        {
            public cIdioma()
                : base(IdiomaColection)
            { }
        }

        public enum eOpcionais
        {
            eSEM_OPCIONAIS = 0,
            ePRESSAO_REMOTA = 1,
            eREGULAGEM_VACUO = 2,
            ePRESSAO_REMOTA_REGULAGEM_VACUO = 3,
            eALIVIO_COM_CONEXAO = 4,
            eREGULAGEM_P_E_N = 5
        }

        public class cOpcionaisInfo : cREPiTEXNetModelBaseInfo
        {
            private eOpcionais _Tipo;

            public cOpcionaisInfo(eOpcionais Tipo, string Id, string Descricao)
                : base(Id, Descricao)
            {
                _Tipo = Tipo;
            }

            eOpcionais Tipo
            {
                get { return _Tipo; }
                set { _Tipo = value; }
            }
        }

        public class cOpcionais : cModelBase<cOpcionaisInfo>
        {
            public cOpcionais()
                : base(OpcionaisColection)
            { }
        }



        /// <summary>
        /// Plain mutable static ints rather than const, so any code can reassign them.
        /// </summary>
        public static int PROTOCOL_TEXTNET = 0;
        public static int PROTOCOL_SENSIRION = 1;

        public static int SENSIRION_UNIT_CCM = 0;
        public static int SENSIRION_UNIT_LPM = 1;

        /// <summary>
        /// These values are selector codes 0 to 4, not the factors themselves:
        /// SENSIRION_FACTTOR_128 is 1 and SENSIRION_FACTTOR_1 is 4.
        /// </summary>
        public static int SENSIRION_FACTTOR_AUTO = 0;
        public static int SENSIRION_FACTTOR_128 = 1;
        public static int SENSIRION_FACTTOR_100 = 2;
        public static int SENSIRION_FACTTOR_50 = 3;
        public static int SENSIRION_FACTTOR_1 = 4;


        public static int SENSIRION_MODE_FLOW = 0;
        public static int SENSIRION_MODE_TEMPERATURE = 1;

        /// <summary>
        /// Names are picked by array position: index 0 is "TexNet" and index 1 is "Terminal (CLI)",
        /// and any other index throws IndexOutOfRangeException.
        /// </summary>
        public static string[]  ProtocolNames = new string[]
        {
            "TexNet",
            "Terminal (CLI)"
        };

        /// <summary>
        /// Entry Ids here are the enum values written as text, so Info("2") and Info(2) both return
        /// the eTexNET entry.
        /// </summary>
        public static List<cTipoComunicacaoInfo> TipoComunicacaoColection = new List<cTipoComunicacaoInfo>()
        { 
              new cTipoComunicacaoInfo(eTipoComunicacao.eAnalogico, "0", "Analógico")
            , new cTipoComunicacaoInfo(eTipoComunicacao.eDigitalCLI, "1", "Digital RS232-CLI")
            , new cTipoComunicacaoInfo(eTipoComunicacao.eTexNET, "2", "Digital RS232-TexNET")
        };

        /// <summary>
        /// Must stay below TipoComunicacaoColection because static initializers run top to bottom.
        /// If this line came first, the base would store a null list and every lookup would throw
        /// NullReferenceException.
        /// </summary>
        public static cTipoComunicacao TipoComunicacao = new cTipoComunicacao();


        public static List<cControleInfo> ControleColection = new List<cControleInfo>()
        { 
              new cControleInfo(eControle.eSEM_IHM, "0", "Sem IHM")
            , new cControleInfo(eControle.eCOM_IHM, "1", "Com IHM")
            , new cControleInfo(eControle.eCARENAGEM_SIMPLES, "2", "Carenagem simples")
        };

        public static cControle Controle = new cControle();

        public static List<cReguladorInfo> ReguladorColection = new List<cReguladorInfo>()
        { 
              new cReguladorInfo(eRegulador.eSEM_IHM, "0", "Sem IHM")
            , new cReguladorInfo(eRegulador.eCOM_IHM, "1", "Com IHM")
            , new cReguladorInfo(eRegulador.eCARENAGEM_SIMPLES, "2", "Carenagem simples")
        };

        public static cRegulador Regulador = new cRegulador();

        /// <summary>
        /// The Ids skip "2": from eINGLES on, the Id is one more than the enum value. So Info("2")
        /// returns null, and eINGLES is found with Info("3") or Info(2).
        /// </summary>
        public static List<cIdiomaInfo> IdiomaColection = new List<cIdiomaInfo>()
        { 
              new cIdiomaInfo(eIdioma.ePORTUGUES, "0", "Português")
            , new cIdiomaInfo(eIdioma.eESPANHOL, "1", "Espanhol")
            , new cIdiomaInfo(eIdioma.eINGLES, "3", "Inglês")
            , new cIdiomaInfo(eIdioma.eFRANCES, "4", "Francês")
            , new cIdiomaInfo(eIdioma.eALEMAO, "5", "Alemão")
        };

        public static cIdioma Idioma = new cIdioma();


        /// <summary>
        /// Value 3's description combines options 1 and 2, but it is a separate entry found only by
        /// Id "3" or position 3.
        /// </summary>
        public static List<cOpcionaisInfo> OpcionaisColection = new List<cOpcionaisInfo>()
        { 
              new cOpcionaisInfo(eOpcionais.eSEM_OPCIONAIS, "0", "Sem Opcionais")
            , new cOpcionaisInfo(eOpcionais.ePRESSAO_REMOTA, "1", "Pressão Remota")
            , new cOpcionaisInfo(eOpcionais.eREGULAGEM_VACUO, "2", "Regulagem Vácuo")
            , new cOpcionaisInfo(eOpcionais.ePRESSAO_REMOTA_REGULAGEM_VACUO, "3", "Pressão Remota + Regulagem vácuo")
            , new cOpcionaisInfo(eOpcionais.eALIVIO_COM_CONEXAO, "4", "Alívio com conexão")
            , new cOpcionaisInfo(eOpcionais.eREGULAGEM_P_E_N, "5", "Regulagem + e -")
        };

        /// <summary>
        /// Like the other wrappers, this one is built after its list, so the base receives a
        /// non-null reference.
        /// </summary>
        public static  cOpcionais Opcionais = new cOpcionais();
        
        
    }
}
