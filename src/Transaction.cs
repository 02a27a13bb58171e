/*
 * Records a purchase locally. Compile stamps it with a per-user sequence number and Unix time in
 * seconds. It then appends it to a semicolon-separated list of comma-separated records kept in
 * obscured prefs, and logs it.
 */
using System;
using UnityEngine;
using CodeStage.AntiCheat.ObscuredTypes;

[Serializable]
public class Transaction
{
    public string id_provider_transaction = string.Empty;
    public string amount = string.Empty;
    public string id_transaction = string.Empty;
    public string timestamp = string.Empty;

    public Transaction() { }

    public void Compile( string _id_provider_transaction, int _amount )
    {
        // The counter restarts at zero when no login id is stored; the stored count then becomes
        // this id plus one, so a stored 4 gives id 4 and stores 5.
        int transactionCount = ObscuredPrefs.GetInt( "user_transactionsCount" );

        // Verify if local user is logged
        if( string.IsNullOrEmpty( ObscuredPrefs.GetString( "user_idLogin" ) ) )
            transactionCount = 0;

        ObscuredPrefs.SetInt( "user_transactionsCount", transactionCount + 1 );

        id_provider_transaction = _id_provider_transaction;
        amount = _amount.ToString();
        id_transaction = transactionCount.ToString();
        // Whole seconds since the Unix epoch, rounded by the F0 format.
        timestamp = ( DateTime.UtcNow.Subtract( new DateTime( 1970, 1, 1, 0, 0, 0 ) ).TotalSeconds ).ToString( "F0" );

        SaveTransaction();
    }

    private void SaveTransaction()
    {
        string transactionData = id_provider_transaction + "," + amount + "," + id_transaction + "," + timestamp;
        string unfinishedTransactions = ObscuredPrefs.GetString( "user_transactions" );

        if( unfinishedTransactions == string.Empty )
            ObscuredPrefs.SetString( "user_transactions", transactionData );

        else
            ObscuredPrefs.SetString( "user_transactions", unfinishedTransactions + ";" + transactionData );

        // Log
        GameManager.Instance.Log( "New transaction saved. ID provider: " + id_provider_transaction + "; Amount: " + amount + "; ID transaction: " + id_transaction + "; Timestamp: " + timestamp + "." );
    }
}
