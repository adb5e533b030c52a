/*
 * Serializable record with an animal id, date, bull name and optional nullable id. Each setter
 * returns early when the value is unchanged; otherwise it stores the value and calls
 * NotifyPropertyChanged with the matching Cobertura key, so listeners hear only real changes.
 */
using Constants.Entidades;
using Domain.Pecuaria;
using System;
using System.Runtime.Serialization;

namespace Domain.Pecuaria
{
    [DataContract]
    public class CoberturaBO : bo.BasicBO
	{
		[DataMember]
		public int IdAnimal
		{
			get { return _IdAnimal; }
			set { if (_IdAnimal == value) return; _IdAnimal = value; NotifyPropertyChanged(Cobertura.IdAnimal); }
		}
		private int _IdAnimal;

		[DataMember]
		public DateTime DataDaCobertura
		{
			get { return _DataDaCobertura; }
			// DateTime.Equals compares ticks and ignores Kind, so the same instant relabelled Utc
			// or Local raises no notification.
			set { if (DateTime.Equals(_DataDaCobertura, value)) return; _DataDaCobertura = value; NotifyPropertyChanged(Cobertura.DataDaCobertura); }
		}
		private DateTime _DataDaCobertura;

		[DataMember]
		public string NomeDoTouro
		{
			get { return _NomeDoTouro; }
			// Ordinal comparison makes a case-only edit count as a change, while null to null does
			// not.
			set { if (string.Equals(_NomeDoTouro, value, StringComparison.Ordinal)) return; _NomeDoTouro = value; NotifyPropertyChanged(Cobertura.NomeDoTouro); }
		}
		private string _NomeDoTouro;

        [DataMember]
        public Nullable<int> IdPesagemVacinacao
        {
            get { return _IdPesagemVacinacao; }
            // Nullable.Equals treats two nulls as equal, but null versus any value notifies.
            set { if (Nullable.Equals(_IdPesagemVacinacao, value)) return; _IdPesagemVacinacao = value; NotifyPropertyChanged(Cobertura.IdPesagemVacinacao); }
        }
        private Nullable<int> _IdPesagemVacinacao;

    }
}
