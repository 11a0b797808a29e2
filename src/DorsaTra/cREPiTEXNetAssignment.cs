using System.Collections.Generic;

namespace DorsaTra
{
    public static class cREPiTEXNetConstants
    {
        public static readonly uint LocalSensorID = 1;
        public static readonly uint RemoteSensorID = 2;
    }    

    /// <summary>
    /// Classe para gerenciar as cessões de REPi para usar com a nova abordagem da porta UDP
    /// </summary>
    public sealed class cREPiTEXNetAssignment
    {
        /// <summary>
        /// Lazily created with no locking; two threads reaching Instance at once for the first time
        /// could each build an instance.
        /// </summary>
        private static cREPiTEXNetAssignment _Instance;

        

        /// <summary>
        /// Resultado da verificacao de assinatura
        /// </summary>
        public enum eAssignResult
        {
            /// <summary>
            /// Resultado caso a cessão não esteja atrelada a nenhum no
            /// </summary>
            eIsFreeToAssign = 0,
            /// <summary>
            /// Resultado caso o no qual a cessão esta atrelado é o mesmo que esta perguntando
            /// </summary>
            eIsAssignedToThisREPiTEXNet,
            /// <summary>
            /// Resultado caso o no qual a cessão esta atrelado é outro no.
            /// </summary>
            eIsAssinedToOtherREPiTEXNet
        }

        /// <summary>
        /// Classe para armazenar os dados da cessao e o no atrelado a ela.
        /// </summary>
        private class cREPiTEXNetLink
        {
            public cREPiTEXNet REPiTEXNet { get; set; }
            public string SerialNumber { get; set; }
            public cREPiTEXNetLink()
            {
                REPiTEXNet = null;
                SerialNumber = null;
            }

            public cREPiTEXNetLink(cREPiTEXNet REPiTEXNet, string SerialNumber)
            {
                this.REPiTEXNet = REPiTEXNet;
                this.SerialNumber = SerialNumber;
            }

           
        }

        /// <summary>
        /// Lista de todas as cessões e o no no qual as cessões estao atrelados
        /// </summary>
        private List<cREPiTEXNetLink> REPiTEXNetLinks;

        /// <summary>
        /// Construtor da classe de cessões
        /// </summary>
        private cREPiTEXNetAssignment()
        {
            REPiTEXNetLinks = new List<cREPiTEXNetLink>();
        }

        /// <summary>
        /// Retorna o singleton da classe de gerenciamento de cessões.
        /// </summary>
        public static cREPiTEXNetAssignment Instance
        {
            get
            {
                // Created on first access.
                return _Instance ?? (_Instance = new cREPiTEXNetAssignment());
            }
        }

        /// <summary>
        /// Verifica se a cessão já esta adicionada na lista de cessões
        /// </summary>
        /// <param name="SerialNumber">Serial number da cessão</param>
        /// <returns>True se a cessão ja estiver adicionada</returns>
        public bool IsAssigned(string SerialNumber)
        {
            foreach (var Link in REPiTEXNetLinks)
            {
                // Plain string equality: case-sensitive, and a null serial matches a link stored
                // with a null serial.
                if (Link.SerialNumber == SerialNumber)
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Retorna o resultado da verificacao de assinatura do no passado como parametro e a cessao atrelada a esse no
        /// </summary>
        /// <param name="REPiTEXNet">O no que se quer verificar a assinatura</param>
        /// <param name="SerialNumber">Serial number da cessao</param>
        /// <returns>O resultado da verificacao da assinatura</returns>
        public eAssignResult IsAssigned(cREPiTEXNet REPiTEXNet, string SerialNumber)
        {
            // Returns on the first link that matches either the serial or the node, so the order
            // of the list decides the result.
            foreach (var Link in REPiTEXNetLinks)
            {
                if (Link.SerialNumber == SerialNumber)
                {
                    if (Link.REPiTEXNet == REPiTEXNet)
                        return eAssignResult.eIsAssignedToThisREPiTEXNet;
                    else 
                        return eAssignResult.eIsAssinedToOtherREPiTEXNet;
                }
                else 
                {
                    // A different serial already bound to this node is reported as assigned
                    // elsewhere, keeping each node to one serial.
                    if (Link.REPiTEXNet == REPiTEXNet)
                    {
                        if (Link.SerialNumber == SerialNumber)
                            return eAssignResult.eIsAssignedToThisREPiTEXNet;
                        else
                            return eAssignResult.eIsAssinedToOtherREPiTEXNet;
                    }
                }
            }

            return eAssignResult.eIsFreeToAssign;
        }

        /// <summary>
        /// Adiciona a cessao do no a lista de cessoes
        /// </summary>
        /// <param name="REPiTEXNet">No</param>
        /// <returns>True caso consiga adicionar cessao a lista</returns>
        public bool Assign(cREPiTEXNet REPiTEXNet)
        {
            // Rejects a serial that is already present even when it belongs to the same node. Only
            // the serial is checked; a node already holding another serial is not rejected here.
            if (IsAssigned(REPiTEXNet.SerialNumber))
                return false;

            // The serial is copied into the link at assignment, so a later change to the node's
            // SerialNumber does not move the link.
            REPiTEXNetLinks.Add(new cREPiTEXNetLink(REPiTEXNet, REPiTEXNet.SerialNumber));

            return true;
        }
        /// <summary>
        /// Remove as assinaturas do no na lista
        /// </summary>
        /// <param name="REPiTEXNet">No</param>
        /// <returns>True se encontrar a cessao na lista e removelo</returns>
        public bool RemoveAssignment(cREPiTEXNet REPiTEXNet)
        {
            for (int x = 0; x < REPiTEXNetLinks.Count; x++)
            {
                // Reference equality on the node; only the first matching link is removed.
                if (REPiTEXNetLinks[x].REPiTEXNet == REPiTEXNet)
                {
                    REPiTEXNetLinks.RemoveAt(x);
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Remove a assinatura atrelada a essa cessao
        /// </summary>
        /// <param name="SerialNumber">Serial number da cessao</param>
        /// <returns>True se encotrar na lista e remove-lo</returns>
        public bool RemoveAssignment(string SerialNumber)
        {
            for (int x = 0; x < REPiTEXNetLinks.Count; x++)
            {
                if (REPiTEXNetLinks[x].SerialNumber == SerialNumber)
                {
                    // Removes only the first link with this serial, then stops.
                    REPiTEXNetLinks.RemoveAt(x);
                    return true;
                }
            }

            return false;
        }
    }
}
