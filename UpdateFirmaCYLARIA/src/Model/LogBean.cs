using System;
namespace UpdateFirmaCYLARIA.Model
{
	/// <summary>
	/// Entidad del programa de actualización.
	/// </summary>
	class LogBean
	{
		public String mensaje 
		{ 
			get { return this._mensaje; } 
			set { this._mensaje = value; } 
		}
		 
		public Boolean esError 
		{ 
			get { return this._esError; } 
			set { this._esError = value; } 
		}
		 
		public String codigo
		{
			get { return this._codigo; }
			set { this._codigo = value; }
		}

		private String _mensaje;

		private Boolean _esError;

		private String _codigo;

		/// <summary>
		/// Constructor de la entidad
		/// </summary>
		public LogBean()
		{
			// Defaults are empty strings rather than null, so consumers can concatenate without
			// checks.
			this.mensaje = "";
			this.esError = false;
			this.codigo = "";
		}
	}
}
