// Substituto da biblioteca Funcoes do integrador: os complementos do configurador
// (lidos de complementos.txt) e a regra do número da NFS-e, só com o que o plugin chama.
using System;
using System.IO;

namespace Funcoes
{
    public static class FunGenericas
    {
        /// <summary>
        /// Valor de uma chave do configurador para a empresa, lido de complementos.txt na pasta de trabalho,
        /// uma linha "cpfcnpj;chave;valor" por complemento; "" quando não há
        /// </summary>
        public static string BuscaComplementosConfigurador(string cpfCnpj, string chave)
        {
            if (!File.Exists("complementos.txt")) return "";

            foreach (string linha in File.ReadAllLines("complementos.txt"))
            {
                string[] campos = linha.Split(';');
                if (campos.Length >= 3 && campos[0].Trim() == cpfCnpj && campos[1].Trim() == chave)
                    return campos[2];
            }
            return "";
        }

        /// <summary>
        /// Número da NFS-e entregue ao ERP: com formataNumero = sim, um número de mais de 9 dígitos perde os 4 primeiros
        /// </summary>
        public static string VerificaNumeroNfseParam(string cpfCnpj, string numero)
        {
            if (BuscaComplementosConfigurador(cpfCnpj, "formataNumero").Trim().ToLower() == "sim" && numero.Length > 9)
                return numero.Substring(4);
            return numero;
        }
    }
}
