/*
 * Runs up to 1000 rounds against the service configured as "PublicStorage". Each round creates a
 * resource, reads it back, replaces it with a new Guid and reads it again, all inside one new
 * transaction. The returned endpoint address does two jobs: it retargets the channel, and its
 * "ResourceDescriptor" header names the resource for Get and Put. Any exception ends every
 * remaining round and is printed.
 */
using System;
using System.ServiceModel;
using WelvaLix.WSTransfer;
using WelvaLix.WSTransfer.Adapters;
using System.Transactions;
using System.Collections;
using System.Xml.Serialization;
using System.ServiceModel.Channels;

namespace ClientApplication
{
	internal class Program
	{
		private static void Main(string[] args)
		{
			try
			{
				for (int i=0;i<1000;i++)
				{																	
				
				using (ChannelFactory<IWSTransfer> cf=new ChannelFactory<IWSTransfer>("PublicStorage"))
				{
					cf.Open();
					IWSTransfer channel=cf.CreateChannel();					
					
					// RequiresNew gives each round its own transaction with a 35 second timeout;
					// leaving the scope without Complete rolls it back.
					using (TransactionScope ts=new TransactionScope(TransactionScopeOption.RequiresNew,TimeSpan.FromSeconds(35)))
					{						
	
						ArrayList resource=new ArrayList(2);
						resource.Add("Jane");
						resource.Add(DateTime.Now);
						
						CreateResponse resp=channel.Create(new CreateRequest(resource));
						
						Util.ShowMe(resp.EndpointAddress10);
						Console.WriteLine("\nDone, Press any key to test again");
						
						// The factory's address applies only to channels created afterwards, so a
						// new channel is needed to reach the created resource.
						cf.Endpoint.Address=resp.EndpointAddress;
						channel=cf.CreateChannel();

						AddressHeader header=resp.EndpointAddress.Headers.FindHeader("ResourceDescriptor","http://www.servicebus.example/schemas/sb/2005/06/servicebus");
						ResourceDescriptor descriptor=header.GetValue<ResourceDescriptor>();													
						GetResponse getResponse=channel.Get(new GetRequest(descriptor));

						Util.ShowMe(getResponse);

						Console.WriteLine("\n Press any key to 'Put Resource'");
						object obj=Guid.NewGuid();
						Util.ShowMe(obj);
						
						channel.Put(new PutRequest(obj,descriptor));
						getResponse=channel.Get(new GetRequest(descriptor));
						Util.ShowMe(getResponse);
					
							// Complete must run before the scope is disposed, or the round's work
							// is not committed.
							ts.Complete();					
					}
					Console.WriteLine("\nDone, Press any key to test again");				
					// The next round starts only after Enter is pressed.
					Console.ReadLine();
		
					}	
				}
			}
			catch(Exception e)
			{
				Console.WriteLine(e);
			}		
			
			Console.ReadLine();
		}
	}
}
