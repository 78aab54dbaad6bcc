/*
 * Holds the state of one profile load from a local or cloud source: its status, the loaded profile
 * if any, a failure reason and a backup flag.
 */
namespace ProfilePersistence
{
	public class ProfileLoadRequest
	{
		public readonly Type type;
		public PlayerProfile profile;

		public Status status;
		public ProfilePersistenceController.LoadResult failReason;
		public bool isBackup;

		public ProfileLoadRequest(Type iType)
		{
			this.type = iType;
		}

		public override string ToString()
		{

			// The fail reason is appended only when the status is Failed; otherwise the string
			// ends with a trailing space.
			return "ProfileLoadRequest (" + this.type.ToString() + "): Profile is " + (this.profile != null ? "loaded" : "null")
				+ " Status: " + this.status.ToString() +
				 " " + (this.status == Status.Failed ? "Fail Reason : " + this.failReason.ToString() : string.Empty);
		}

		public enum Status
		{
			None,
			Loading,
			Completed,
			Failed,
		}

		public enum Type
		{
			Local,
			Cloud,
		}
	}

}
