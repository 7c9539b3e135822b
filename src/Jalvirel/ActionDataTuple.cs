/*
 * Pairs a type and a name with an ActionDataGetter. Data and ToString read the getter indexed by
 * the stored type, so they show whatever the getter holds at that moment.
 */
using System;
using System.Text;

namespace Jalvirel {
	public class ActionDataTuple {
		readonly Type type;
		readonly string name;
		ActionDataGetter actionMetadata;
		public ActionDataTuple(ActionDataGetter actionMetadata, Type type, string name) {
			this.type = type;
			this.name = name;
			this.actionMetadata = actionMetadata;
		}
		public Type Type {
			get { return type; }
		}
		public string Name {
			get { return name; }
		}

		public JalvirelBaseActionType Data {
			get { return actionMetadata[type]; }
		}

		/// <summary>
		/// Passes the data to the getter without the stored type, unlike Data, which reads by type.
		/// </summary>
		public void SetData(JalvirelBaseActionType data) {
			actionMetadata.SetData(data);
		}

		public override string ToString () {
			StringBuilder sb = new StringBuilder();
			sb.Append("(");
			sb.Append(type);
			sb.Append(", ");
			sb.Append(name);
			sb.Append(", ");
			sb.Append(actionMetadata[type]);
			sb.Append(")");
			return sb.ToString();
		}
	}
}
