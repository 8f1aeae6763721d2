namespace Game.Model
{
	/// <summary>
	/// The server's error codes, named as its error bodies name them.
	/// </summary>
	public enum ErrorCode
	{
		Unknown,
		Request_NotFound,
		Request_InvalidParameter,
		Request_MaintenanceMode,
		Request_ForceMaintenanceMode,
		User_NotFound,
		User_InvalidNameError,
		User_ResourceOverflowError,
		Play_ExpiredCampaignError,
		DALTALOR_CESAAgeError,
		DALTALOR_MaintenanceError,
		DALTALOR_TimeoutError,
		DALTALOR_DepositAppleStoreServerError,
		DALTALOR_DepositError,
	}
}
