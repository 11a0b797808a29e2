/*
 * Parses a REPi model code of the form REPi-NNN-NN/NNNN-N into fixed-position fields. setModel
 * checks the pattern, cuts each field at its constant offset, derives the numeric range and maps
 * option fields to indices through the cREPiTEXNetModeling tables. The has/is queries then test
 * those indices. Until a valid model is set, fields are empty, the range is 0 and every index is
 * -1, so every query returns false.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;

namespace DorsaTra
{
    public class cREPiTEXNetModel
    {
        /// <summary>
        /// Offsets into the 18-character code: 5 to 7 are the three range digits, 9 and 10 the
        /// digits after the second '-', 12 to 15 the digits after '/', and 17 the last digit.
        /// </summary>
        const int RANGE_INDEX = 5;
        const int RANGE_LEN = 3;

        const int COMUNICACAO_INDEX = 9;
        const int COMUNICACAO_LEN = 1;

        const int CONTROLE_INDEX = 10;
        const int CONTROLE_LEN = 1;

        const int REGULADOR_INDEX = 12;
        const int REGULADOR_LEN = 1;

        const int IDIOMA_INDEX = 13;
        const int IDIOMA_LEN = 1;

        const int ESPECIAL_INDEX = 14;
        const int ESPECIAL_LEN = 2;

        const int OPCIONAIS_INDEX = 17;
        const int OPCIONAIS_LEN = 1;


        string model;
        string idRange;
        string idComunicacao;
        string idControle;
        string idRegulador;
        string idIdioma;
        string idEspecial;
        string idOpcionais;

        double Range;

        int idxComunicacao;
        int idxControle;
        int idxRegulador;
        int idxIdioma;
        int idxOpcionais;

        public cREPiTEXNetModel()
        {
            model = "";
            idRange = "";
            idComunicacao = "";
            idControle = "";
            idRegulador = "";
            idIdioma = "";
            idEspecial = "";
            idOpcionais = "";
            Range = 0;
            idxComunicacao = -1;
            idxControle = -1;
            idxRegulador = -1;
            idxIdioma = -1;
            idxOpcionais = -1;
        }

        public bool setModel(string smodel)
        {
            if (isModelValid(smodel))
            {
                model = smodel;

                idRange       = model.Substring(RANGE_INDEX, RANGE_LEN);
                idComunicacao = model.Substring(COMUNICACAO_INDEX, COMUNICACAO_LEN);
                idControle    = model.Substring(CONTROLE_INDEX, CONTROLE_LEN);
                idRegulador   = model.Substring(REGULADOR_INDEX, REGULADOR_LEN);
                idIdioma      = model.Substring(IDIOMA_INDEX, IDIOMA_LEN);
                idEspecial    = model.Substring(ESPECIAL_INDEX, ESPECIAL_LEN);
                idOpcionais   = model.Substring(OPCIONAIS_INDEX, OPCIONAIS_LEN);


                // First two digits divided by 10, times 10 to the third digit. Example: range
                // field 253 gives 25 / 10 × 10^3 = 2500.
                Range = ((double.Parse(idRange.Substring(0, 2)) / 10.0) * Math.Pow(10, double.Parse(idRange.Substring(2, 1))));

                idxComunicacao = cREPiTEXNetModeling.TipoComunicacao.Index(idComunicacao);
                idxControle    = cREPiTEXNetModeling.Controle.Index(idControle);
                idxRegulador   = cREPiTEXNetModeling.Regulador.Index(idRegulador);
                idxIdioma      = cREPiTEXNetModeling.Idioma.Index(idIdioma);
                idxOpcionais   = cREPiTEXNetModeling.Opcionais.Index(idOpcionais);

                return true;
            }
            // An invalid code leaves the earlier model and its fields unchanged.
            return false;
        }

        public bool isModelValid()
        {
            return isModelValid(model);
        }

        static public bool isModelValid(string smodel)
        {
            Regex regex = new Regex(@"^REPi-[0-9]{3}-[0-9]{2}/[0-9]{4}-[0-9]{1}$");
            return regex.IsMatch(smodel);
        }

        public double getRange()
        {
            return Range;
        }

        public string getSpecialCode()
        {
            return this.idEspecial;
        }

        public bool hasNegativeRegulation()
        {
            // Option index 3 counts as both negative regulation and remote sensor.
            return ((idxOpcionais == 3)||(idxOpcionais == 5)||(idxOpcionais == 2));
        }

        public bool hasRemoteSensor()
        {
            return ((idxOpcionais == 3) || (idxOpcionais == 1));
        }

        /// <summary>
        /// Both communication checks compare the index from the TipoComunicacao table; -1 before a
        /// valid model gives false.
        /// </summary>
        public bool isTexNET()
        {
            return (idxComunicacao == 2);
        }

        public bool isRemote()
        {
            return (idxComunicacao == 1);
        }
    }
}
